/*
 * Inflates the second passcode page and routes its continue button to the host PasscodeActivity's
 * ShowUnlock, passing this fragment as the caller.
 */
using System;

internal class
SecondPageFragment : AndroidX.Fragment.App.Fragment
{
    public override Android.Views.View OnCreateView(
        Android.Views.LayoutInflater inflater,
        Android.Views.ViewGroup container,
        Android.OS.Bundle savedInstanceState)
    {
        Android.Views.View root = inflater.Inflate(Resource.Layout.passcode_second_page, container, false);
        root.FindViewById<Android.Widget.Button>(Resource.Id.ButtonContinue).Click += this.OnButtonClick;
        return root;
    }

    /// <summary>
    /// The cast throws InvalidCastException when the host is any other activity.
    /// </summary>
    private void OnButtonClick(object sender, EventArgs e)
    {
        ((PasscodeActivity)this.Activity).ShowUnlock(this);
    }
}

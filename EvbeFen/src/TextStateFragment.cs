using System;

// Shows a text message and keeps it across fragment recreation
// by restoring it from the saved instance state.
internal class
TextStateFragment : AndroidX.Fragment.App.Fragment
{
    /// <summary>
    /// Stays null until OnCreateView runs.
    /// </summary>
    private Android.Widget.TextView
    textView;

    private string
    text;
    /// <summary>
    /// A value set before the view exists is only stored, and OnCreateView shows it later.
    /// </summary>
    public string DisplayText
    {
        get { return this.text; }
        // The view is updated directly when it already exists.
        set { this.text = value; if (this.textView != null) this.textView.Text = this.text; }
    }

    public override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // The bundle is null on first creation, so text keeps whatever DisplayText set earlier.
        if (savedInstanceState != null)
            this.text = savedInstanceState.GetString(ResourceText.GetString(858023));
    }

    public override Android.Views.View OnCreateView(
        Android.Views.LayoutInflater inflater,
        Android.Views.ViewGroup container,
        Android.OS.Bundle savedInstanceState)
    {
        Android.Views.View root = inflater.Inflate(Resource.Layout.passcode_countdown_page, container, false);
        this.textView = root.FindViewById<Android.Widget.TextView>(Resource.Id.passcode_countdown_text);
        // Applies text that was set before the view existed.
        this.textView.Text = this.text;
        root.FindViewById<Android.Widget.Button>(Resource.Id.ButtonCancel).Click += this.OnButtonClick;
        return root;
    }

    public override void OnSaveInstanceState(Android.OS.Bundle outState)
    {
        // Preserve the message across rotation / recreation.
        base.OnSaveInstanceState(outState);
        outState.PutString(ResourceText.GetString(858005), this.text);
    }

    /// <summary>
    /// The cast throws if the host is not a PasscodeActivity.
    /// </summary>
    private void OnButtonClick(object sender, EventArgs e)
    {
        ((PasscodeActivity)this.Activity).ExitPasscode(this);
    }
}

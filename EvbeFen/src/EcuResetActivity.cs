/*
 * Hosts a screen with a single button that runs the shared device session's StartAsync while
 * showing progress and keeping the display awake. The activity only names its presenter type, and
 * the nested screen does the work. The screen takes the session from the logging preferences
 * during creation and uses it when the button is clicked, so creation must come before any click.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrareTo.Droid;

[Activity(Label = "ECU Reset")]
class EcuResetActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(EcuResetScreen);

    class EcuResetScreen : ActivityHostBase<EcuResetActivity>
    {
        SmartCardSession Session { get; set; }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.ActEcuReset);

            Activity.FindViewById<Button>(Resource.Id.ResetButton).Click += OnResetClicked;
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.Toolbar));
            // A non-null device of a type other than SmartCardSession makes this cast throw.
            Session = (SmartCardSession)LoggingPreferencesManager.Instance.Device;
        }

        void OnResetClicked(object sender, EventArgs e)
        {
            // The task is not awaited, so the handler returns at once; failures are caught inside
            // ResetAsync.
            TaskExtensions.Forget(ResetAsync());
        }

        async Task ResetAsync()
        {
            IsBusy = true;
            Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            Activity.ShowProgress(string.Format(ResourceText.GetString(858278), 15), -1);

            try
            {
                await Session.StartAsync();
                Activity.ShowSuccessMessage(ResourceText.GetString(858216));
            }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }

            Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            IsBusy = false;
        }
    }
}

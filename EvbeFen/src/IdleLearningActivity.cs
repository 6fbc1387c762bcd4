/*
 * Hosts a screen with a single Start button that runs the shared device session's StopAsync under
 * a progress message, then reports success or the exception's message. The nested screen reads the
 * session once during creation and awaits it on each click. IsBusy and the keep-screen-on flag are
 * set before the call and cleared after it, whether the call succeeded or failed.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrareTo.Droid;

[Activity(Label = "Idle learning")]
class IdleLearningActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(IdleLearningScreen);

    class IdleLearningScreen : ActivityHostBase<IdleLearningActivity>
    {
        SmartCardSession Session { get; set; }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.ActIdleLearning);

            Activity.FindViewById<Button>(Resource.Id.StartButton).Click += OnStartClicked;
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.Toolbar));
            Session = (SmartCardSession)LoggingPreferencesManager.Instance.Device;
        }

        void OnStartClicked(object sender, EventArgs e)
        {
            TaskExtensions.Forget(IdleLearningAsync());
        }

        async Task IdleLearningAsync()
        {
            IsBusy = true;
            Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            // The value 45 is formatted into the resource text shown with the progress indicator.
            Activity.ShowProgress(string.Format(ResourceText.GetString(858187), 45), -1);

            try
            {
                await Session.StopAsync();
                Activity.ShowSuccessMessage(ResourceText.GetString(858141));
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

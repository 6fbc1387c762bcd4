/*
 * Runs a device check from a close button: the nested ConnectionMonitor presenter takes the device
 * from LoggingPreferencesManager at creation, and a click starts an async sequence that resets it
 * and then polls VerifyAsync. Success is shown only after verification has gone false and then
 * stayed false for 15 seconds; any verification inside that window restarts the cycle. During the
 * run IsBusy is set and the screen is kept on, and any exception is shown as an error message.
 */
using Android.App;
using Android.OS;
using System;
using System.Threading.Tasks;
using Android.Widget;
using Exception = System.Exception;

[Activity(Label = "ECM Tool")]
internal class MainActivity4 : PresenterActivity
{
    protected override System.Type PresenterType
    {
        get
        {
            // Names the nested ConnectionMonitor type as this activity's presenter.
            return (typeof(ConnectionMonitor));
        }
    }

    private class ConnectionMonitor : ActivityHostBase<MainActivity4>
    {
        private DeviceProbe _probe;

        private DeviceProbe Probe
        {
            get
            {
                return (_probe);
            }
            set
            {
                _probe = value;
            }
        }

        protected override void OnCreateWithState(Bundle savedState)
        {
            base.OnCreateWithState(savedState);
            Activity.SetContentView(Resource.Layout.LoggedStartupLayout);
            Activity.SetActionBar(Activity.FindViewById<Android.Widget.Toolbar>(Resource.Id.c73a4));
            Activity.FindViewById<Button>(Resource.Id.closeButton).Click += OnCloseButtonClick;
            // The cast requires the configured device to be a DeviceProbe; any other type throws
            // InvalidCastException here.
            Probe = (DeviceProbe) LoggingPreferencesManager.Instance.Device;
        }

        private void OnCloseButtonClick(System.Object sender, System.EventArgs e)
        {
            // The task is discarded rather than awaited, so RunConnectionCheckAsync must handle
            // its own exceptions, which its catch block does.
            TaskExtensions.Forget(RunConnectionCheckAsync());
        }

        private async System.Threading.Tasks.Task RunConnectionCheckAsync()
        {
            IsBusy = true;
            Activity.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);

            try
            {
                Activity.ShowProgress(ResourceText.GetString(852705), -1);
                await Probe.ResetAsync();

                bool verified;
                do
                {
                    Activity.ShowProgress(ResourceText.GetString(852699), -1);
                    // The empty body makes this a wait: it polls until VerifyAsync first returns
                    // false.
                    while (await Probe.VerifyAsync())
                    {
                    }

                    Activity.ShowProgress(ResourceText.GetString(852685), -1);
                    var start = System.DateTime.Now;
                    do
                    {
                        verified = await Probe.VerifyAsync();
                    }
                    while (!verified && System.DateTime.Now.Subtract(start).TotalSeconds < 15);
                }
                while (verified);

                Activity.ShowSuccessMessage(ResourceText.GetString(852670));
            }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }

            // Reached after both success and a caught exception, so the keep-screen-on flag and
            // IsBusy are cleared on either path.
            Activity.Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
            IsBusy = false;
        }
    }
}

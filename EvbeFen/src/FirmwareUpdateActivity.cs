/*
 * Runs one long asynchronous operation through LoggingPreferencesManager.Instance.FilterAsync on a
 * screen that shows its progress and lets the user cancel or close it. RunUpdateAsync starts it on
 * a fresh start only. It sends progress to ReportProgress and device checks to
 * RequestUsbPermission, which blocks the calling thread until a USB permission answer arrives
 * through UsbPermissionReceiver. The close button cancels while the operation runs and afterwards
 * finishes the activity with the stored result. After a clean finish the screen closes itself with
 * Result.Ok after two seconds.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using System.Threading;
using DrareTo.Droid;

[global::Android.App.ActivityAttribute(Label = "Firmware update")]
internal class FirmwareUpdateActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(FirmwareUpdateScreen);

    private class FirmwareUpdateScreen : ActivityHostBase<FirmwareUpdateActivity>
    {
        /// <summary>
        /// Registered in OnCreateWithState and unregistered in OnDestroyed; its PermissionResponse
        /// event releases a waiting RequestUsbPermission call.
        /// </summary>
        private UsbPermissionReceiver usbPermissionReceiver;
        private bool permissionGranted = false;
        private CancellationTokenSource cancellationSource = null;
        private bool isUpdating = false;
        /// <summary>
        /// Stays Canceled unless RunUpdateAsync reaches its success path, so closing after an error
        /// or a cancel reports Canceled.
        /// </summary>
        private Result result = Result.Canceled;
        /// <summary>
        /// Created unsignaled; RequestUsbPermission resets it and blocks on it, and either the
        /// UI-thread lookup or OnPermissionResponse sets it.
        /// </summary>
        private ManualResetEvent permissionEvent = new ManualResetEvent(false);
        private ProgressBar progressBar;
        private TextView txtStatus;
        private Button btnClose;
        /// <summary>
        /// These fields hold the view state copied in OnSaveState so a recreated screen can show it
        /// again without rerunning the operation.
        /// </summary>
        private string? savedStatusText;
        private Android.Graphics.Color savedStatusTextColor;
        private ViewStates savedProgressBarVisibility;
        private bool savedProgressBarIndeterminate;
        private ViewStates savedCloseVisibility;
        private string? savedCloseText;


        protected override void OnCreateWithState(Android.OS.Bundle? savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);
            ((Activity)Activity).SetContentView(Resource.Layout.FirmwareUpdate);

            ((Activity)Activity).SetActionBar(((Activity)Activity).FindViewById<Android.Widget.Toolbar>(Resource.Id.actionbar));

            txtStatus = ((Activity)Activity).FindViewById<TextView>(Resource.Id.FirmwareUpdate_txtStatus);
            progressBar = ((Activity)Activity).FindViewById<ProgressBar>(Resource.Id.FirmwareUpdate_progressBar);
            btnClose = ((Activity)Activity).FindViewById<Button>(Resource.Id.FirmwareUpdate_btnClose);

            btnClose.Click += OnCloseClick;

            usbPermissionReceiver = new UsbPermissionReceiver();
            usbPermissionReceiver.PermissionResponse += OnPermissionResponse;
            ((Context)Activity).RegisterReceiver(usbPermissionReceiver, new IntentFilter(ResourceText.GetString(857446))
            ) ;

            // On a recreated screen the update is not started again. Only the view state captured
            // in OnSaveState is restored.
            if (!Activity.IsFreshStart)
            {
                txtStatus.Text = savedStatusText;
                txtStatus.SetTextColor(savedStatusTextColor);
                progressBar.Visibility = savedProgressBarVisibility;
                progressBar.Indeterminate = savedProgressBarIndeterminate;
                btnClose.Visibility = savedCloseVisibility;
                btnClose.Text = savedCloseText;
                return;
            }

            // Started without awaiting; RunUpdateAsync handles its own exceptions and updates the
            // views itself.
            TaskExtensions.Forget(RunUpdateAsync());
        }


        protected override void OnDestroyed()
        {
            if (usbPermissionReceiver != null)
            {
                ((Context)Activity).UnregisterReceiver(usbPermissionReceiver);
                usbPermissionReceiver.PermissionResponse -= OnPermissionResponse;
                // Clearing the field makes a second OnDestroyed skip the unregister call.
                usbPermissionReceiver = null;
            }
            base.OnDestroyed();
        }

        protected override void OnStarted()
        {
            // The screen stays on only between OnStarted and OnStopped, so a long operation is not
            // interrupted by screen timeout while the page is visible.
            base.OnStarted();
            ((Activity)Activity).Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
        }

        protected override void OnStopped()
        {
            ((Activity)Activity).Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
            base.OnStopped();
        }

        protected override void OnSaveState(Android.OS.Bundle outState)
        {
            base.OnSaveState(outState);
            savedStatusText = txtStatus.Text;
            // Only the default color of the text color list is kept, which is the red or black set
            // by ShowError, ShowCompleted or ReportProgress.
            savedStatusTextColor = new Android.Graphics.Color(txtStatus.TextColors.DefaultColor);
            savedProgressBarVisibility = progressBar.Visibility;
            savedProgressBarIndeterminate = progressBar.Indeterminate;
            savedCloseVisibility = btnClose.Visibility;
            savedCloseText = btnClose.Text;
        }

        private async Task RunUpdateAsync()
        {
            IsBusy = true;
            isUpdating = true;
            cancellationSource = new CancellationTokenSource();
            // Paired with EndBatch below, which runs after success and after either caught
            // exception.
            LoggingPreferencesManager.Instance.BeginBatch();
            // Set only when FilterAsync returns normally; errors and cancellation leave the screen
            // open with the message and the close button.
            bool finished = false;
            try
            {
                // A false result and any other result each show a different completion text; both
                // count as finished.
                if (await LoggingPreferencesManager.Instance.FilterAsync(new LogMessageHandler(ReportProgress), RequestUsbPermission, cancellationSource.Token) == false)
                    ShowCompleted(ResourceText.GetString(857360));
                else
                    ShowCompleted(ResourceText.GetString(857395));
                finished = true;
            }
            catch (OperationCanceledException)
            {
                ShowError(ResourceText.GetString(857348));
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            LoggingPreferencesManager.Instance.EndBatch();

            isUpdating = false;
            IsBusy = false;
            if (!finished)
                return;

            // Leaves the completion message visible for two seconds before the activity ends by
            // itself with Result.Ok.
            await Task.Delay(2000);
            result = Result.Ok;
            ((Activity)Activity).SetResult(result);

            ((Activity)Activity).Finish();
        }

            

        /// <summary>
        /// A progress of -1 switches the bar to indeterminate and leaves its value alone; any other
        /// value, e.g. 40, makes it determinate with Progress set to 40.
        /// </summary>
        private void ReportProgress(string message, int progress)
        {
            txtStatus.SetTextColor(Android.Graphics.Color.Black);
            txtStatus.Text = message;
            if (progress == -1)
            {
                progressBar.Indeterminate = true;
                return;
            }

            progressBar.Indeterminate = false;
            progressBar.Progress = progress;
        }

        /// <summary>
        /// Device paths without the checked prefix are accepted at once; for the rest, the first
        /// four characters are removed to get the serial used to find the device.
        /// </summary>
        bool RequestUsbPermission(string devicePath)
        {
            if (!devicePath.StartsWith(ResourceText.GetString(857408))) return true;

            string serial = devicePath.Substring(4);

            // Both are reset before the UI-thread work is posted, so an answer left from an
            // earlier request cannot release this wait or supply its result.
            permissionGranted = false;
            permissionEvent.Reset();

            ((Activity)Activity).RunOnUiThread(() =>
            {
                var usbManager = (Android.Hardware.Usb.UsbManager)((Context)Activity).GetSystemService(ResourceText.GetString(858871));

                var device = UsbDeviceSession.FindDevice(Activity, serial);

                // When permission is already held, the event is set here, and no request or
                // broadcast is needed.
                if (usbManager.HasPermission(device))
                {
                    permissionGranted = true;
                    permissionEvent.Set();
                    return;
                }

                // Android delivers the user's answer as a broadcast for this intent, and
                // UsbPermissionReceiver passes it to OnPermissionResponse.
                var permissionIntent = Android.App.PendingIntent.GetBroadcast(Activity, 0, new Intent(ResourceText.GetString(858859)), 0);
                usbManager.RequestPermission(device, permissionIntent);
            });

            // Blocks the thread that called this method until one of the two paths above sets the
            // event.
            permissionEvent.WaitOne();
            return permissionGranted;
        }

        private void OnPermissionResponse(object sender, UsbPermissionEventArgs e)
        {
            // The result is stored before Set, so the thread released from WaitOne reads the
            // user's answer.
            permissionGranted = e.Granted;
            permissionEvent.Set();
        }

        private void ShowError(string message)
        {
            progressBar.Visibility = ViewStates.Invisible;
            txtStatus.SetTextColor(Android.Graphics.Color.Red);
            txtStatus.Text = message;
            btnClose.Text = ResourceText.GetString(857415);
        }

        private void ShowCompleted(string message)
        {
            progressBar.Visibility = ViewStates.Invisible;
            txtStatus.SetTextColor(Android.Graphics.Color.Black);
            txtStatus.Text = message;
            btnClose.Text = ResourceText.GetString(857405);
            // The button is hidden after success because RunUpdateAsync closes the activity itself
            // shortly afterwards.
            btnClose.Visibility = ViewStates.Invisible;
        }

        private void OnCloseClick(object sender, EventArgs e)
        {
            // While running, the button only requests cancellation; RunUpdateAsync then shows the
            // cancel message and clears isUpdating, and a later click closes.
            if (isUpdating)
            {
                cancellationSource.Cancel();
                return;
            }

            ((Activity)Activity).SetResult(result);
            ((Activity)Activity).Finish();
        }
    }
}

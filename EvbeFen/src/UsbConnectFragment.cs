/*
 * Runs validation of a USB-connected device through SettingsManager and shows its progress, its
 * result or an error, raising Finished after a result or RetryRequested when the button is pressed
 * once a run has stopped. ConnectAsync starts when the screen is first pushed and hands
 * SettingsManager two callbacks: UpdateConnectionProgress drives the bar and text, and
 * RequestPermission blocks its calling thread until a USB permission answer exists. The answer
 * comes either from the broadcast receiver registered while attached to the activity or directly
 * from PermissionRequest when permission is already held. Both paths set permissionGranted and
 * then signal deviceResponseEvent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Usb;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class UsbConnectFragment : HudViewControllerBase
{
    private UsbPermissionReceiver usbReceiver;

    /// <summary>
    /// Written by the receiver or by PermissionRequest and read by RequestPermission only after
    /// deviceResponseEvent is signaled.
    /// </summary>
    private bool permissionGranted;
    private CancellationTokenSource cancelTokenSource;
    /// <summary>
    /// True only while ConnectAsync is running, so a button click cancels rather than asks for a
    /// retry.
    /// </summary>
    private bool connecting;
    /// <summary>
    /// These fields hold a snapshot taken by SaveViewState and written back by RestoreViewState.
    /// </summary>
    private string descriptionTextText;
    private Color descriptionTextColor;
    private ViewStates progressBarVisibility;
    private bool progressBarEnabled;
    private ViewStates primaryButtonVisibility;
    private string primaryButtonText;

    protected override int LayoutId => Resource.Layout.usb_connect_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    View connectProgressDrawing { get; set; }

    [Bind(Resource.Id.status_progress)]
    ProgressBar connectProgressBar { get; set; }

    [Bind(Resource.Id.status_text)]
    TextView connectProgressDescription { get; set; }

    [Bind(Resource.Id.primary_button)]
    Button connectProgressButtonPrimary { get; set; }

    Color defaultTextColour { get; set; }

    public event EventHandler Finished;

    public event EventHandler RetryRequested;

    /// <summary>
    /// Starts unsignaled and is reset before each permission request.
    /// </summary>
    private ManualResetEvent deviceResponseEvent = new ManualResetEvent(false);

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(93559);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        connectProgressButtonPrimary.Click += OnPrimaryButtonClick;
        defaultTextColour = ThemeResolver.ResolveColor(Activity.Theme, Android.Resource.Attribute.TextColorPrimary);
        InsetsExtensions.SetInsetsPadding(connectProgressDrawing, ViewFlags.Focusable | ViewFlags.Clickable | ViewFlags.Selectable);
    }

    public override void ViewDidAttachToActivity()
    {
        usbReceiver = new UsbPermissionReceiver();
        usbReceiver.PermissionReceived += OnUsbPermissionReceived;

        // Unregistered in ViewWillDetachFromActivity, so broadcast answers reach this screen only
        // while it is attached.
        Activity.RegisterReceiver(usbReceiver, new IntentFilter(StringTable.GetString(93193)));
    }

    public override void ViewWillDetachFromActivity()
    {
        // The null check turns a detach without an earlier attach, or a second detach, into a
        // no-op.
        if (usbReceiver != null)
        {
            Activity.UnregisterReceiver(usbReceiver);

            usbReceiver.PermissionReceived -= OnUsbPermissionReceived;
            usbReceiver = null;
        }
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        SetKeepScreenOn(true);

        // Validation starts only when the screen is pushed, not each time it reappears.
        if (IsMovingToParentViewController)
        {
            TaskExtensions.Forget(ConnectAsync());
        }
    }

    public override void ViewDidDisappear(bool animated)
    {
        SetKeepScreenOn(false);

        base.ViewDidDisappear(animated);
    }

    public override void SaveViewState()
    {
        base.SaveViewState();

        descriptionTextText = connectProgressDescription.Text;
        progressBarVisibility = connectProgressBar.Visibility;
        descriptionTextColor = new Color(connectProgressDescription.TextColors.DefaultColor);
        primaryButtonText = connectProgressButtonPrimary.Text;
        progressBarEnabled = connectProgressBar.Indeterminate;
        primaryButtonVisibility = connectProgressButtonPrimary.Visibility;
    }

    public override void RestoreViewState()
    {
        base.RestoreViewState();

        connectProgressBar.Indeterminate = progressBarEnabled;
        connectProgressBar.Visibility = progressBarVisibility;
        connectProgressDescription.SetTextColor(descriptionTextColor);
        connectProgressButtonPrimary.Visibility = primaryButtonVisibility;
        connectProgressDescription.Text = descriptionTextText;
        connectProgressButtonPrimary.Text = primaryButtonText;
    }

    private async Task ConnectAsync()
    {
        // Back navigation stays blocked and settings stay batched for the whole run; both are
        // undone after the try, once either the try or a catch has finished.
        IsBackBlocked = true;
        SettingsManager.Instance.BeginBatch();
        connecting = true;
        cancelTokenSource = new CancellationTokenSource();
        var succeeded = false;

        try
        {
            // Pressing the button cancels this token, and the cancellation arrives here as
            // OperationCanceledException.
            var valid = await SettingsManager.Instance.ValidateAsync(UpdateConnectionProgress, RequestPermission, cancelTokenSource.Token);
            if (valid)
            {
                UpdateConnectionResult(StringTable.GetString(86931));
                succeeded = true;
            }
            else
            {
                UpdateConnectionResult(StringTable.GetString(86953));
                succeeded = true;
            }
        }
        catch (OperationCanceledException)
        {
            // After an error `connecting` is false by the time the button is pressed again, so
            // that click goes to RetryRequested.
            UpdateConnectionError(StringTable.GetString(86542));
        }
        catch (Exception ex)
        {
            UpdateConnectionError(ex.Message);
        }

        SettingsManager.Instance.EndBatch();

        connecting = false;
        IsBackBlocked = false;

        if (succeeded)
        {
            // Keeps the result visible for 2000 ms before Finished is raised.
            await Task.Delay(2000);

            var handler = Finished;
            if (handler != null)
            {
                handler(this, null);
            }
        }
    }

    private void UpdateConnectionProgress(string message, int progress)
    {
        connectProgressDescription.SetTextColor(defaultTextColour);

        // Indeterminate is cleared for every update and set again only for -1: ("Reading", 40)
        // shows a bar at 40, while ("Waiting", -1) shows an indeterminate bar.
        connectProgressBar.Progress = progress;
        connectProgressBar.Indeterminate = false;
        connectProgressDescription.Text = message;

        if (progress == -1)
        {
            connectProgressBar.Indeterminate = true;
        }
    }

    private bool RequestPermission(string message)
    {
        var request = new PermissionRequest();
        request.Owner = this;

        // Only status messages lead to a permission request; any other message returns true
        // without asking. The stripped remainder is used as the device name for the lookup.
        if (MessageParser.IsStatusMessage(message))
        {
            request.DeviceName = MessageParser.StripShortPrefix(message);

            permissionGranted = false;
            // Resetting before posting the request stops an earlier signal from releasing this
            // wait. WaitOne has no timeout, and the request runs on the UI thread, so this method
            // must not be called from that thread.
            deviceResponseEvent.Reset();
            Activity.RunOnUiThread(request.RequestUsbPermission);
            deviceResponseEvent.WaitOne();

            return permissionGranted;
        }

        return true;
    }

    private void OnUsbPermissionReceived(object sender, UsbPermissionEventArgs e)
    {
        // The answer is stored before Set so that the waiting thread reads it.
        this.permissionGranted = e.Granted;
        this.deviceResponseEvent.Set();
    }

    private void UpdateConnectionError(string message)
    {
        // Errors hide the bar but keep the button visible, and the text is drawn in PrimaryColor.
        connectProgressBar.Visibility = ViewStates.Invisible;
        connectProgressDescription.Text = message;
        connectProgressDescription.SetTextColor(PrimaryColor);
        connectProgressButtonPrimary.Text = StringTable.GetString(86795);
    }

    private void UpdateConnectionResult(string message)
    {
        connectProgressBar.Visibility = ViewStates.Invisible;
        connectProgressDescription.Text = message;
        // A result hides the button, so no retry is offered during the delay before Finished.
        connectProgressButtonPrimary.Visibility = ViewStates.Invisible;
        connectProgressButtonPrimary.Text = StringTable.GetString(86864);
        connectProgressDescription.SetTextColor(defaultTextColour);
    }

    private void OnPrimaryButtonClick(object sender, System.EventArgs e)
    {
        if (this.connecting)
        {
            this.cancelTokenSource.Cancel();
            return;
        }

        RetryRequested.Invoke(this, null);
    }

    /// <summary>
    /// Carries the owner and the device name into the callback that RequestPermission posts to the
    /// UI thread.
    /// </summary>
    private sealed class PermissionRequest
    {
        public UsbConnectFragment Owner;
        public string DeviceName;

        internal void RequestUsbPermission()
        {
            var usbManager = (UsbManager)Owner.ApplicationContext.GetSystemService(StringTable.GetString(87650));
            var device = UsbBulkChannel.FindDeviceByName(Owner.ApplicationContext, DeviceName);

            // When permission is already held, the waiting thread is released at once and no
            // broadcast is involved.
            if (usbManager.HasPermission(device))
            {
                Owner.permissionGranted = true;
                Owner.deviceResponseEvent.Set();
                return;
            }

            // Otherwise the system replies through this pending broadcast, which the registered
            // receiver turns into PermissionReceived.
            var permissionIntent = PendingIntent.GetBroadcast(Owner.Activity, 0, new Intent(StringTable.GetString(87704)), PendingIntentFlags.Mutable);
            usbManager.RequestPermission(device, permissionIntent);
        }
    }
}

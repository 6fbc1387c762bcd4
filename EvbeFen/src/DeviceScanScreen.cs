/*
 * Shows a cancellable screen that waits for the device named by DeviceName, either by scanning
 * through the connector or by retrying a connect every five seconds. NeedsScan picks the path when
 * the view appears. A scan match stops scanning and starts a three-second repeating timer that
 * ends the screen through Complete, while a successful connect calls Complete directly. The
 * finished and cancelled flags are shared by Complete, Close and the loop so that only one ending
 * runs, with Close raising Finished and Complete raising Cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class DeviceScanScreen : HudViewControllerBase
{
    [Bind (Resource.Id.content_view)]
    View ActivateView { get; set; }

    [Bind (Resource.Id.cancel_button)]
    Button CancelButton { get; set; }

    protected override int LayoutId
    {
        get {
            return
                Resource.Layout.device_scan_screen;
        }
    }

    DeviceConnector Connector
    {
        get {
            return (DeviceConnector)SettingsManager.Instance.Transport;
        }
    }

    bool NeedsScan
    {
        get {
            return MessageParser.IsErrorMessage (DeviceName);
        }
    }

    public string DeviceName { get; set; }

    public event EventHandler Finished;

    public event EventHandler Cancelled;

    public override void Init ()
    {
        base.Init ();

        System.Diagnostics.Trace.TraceInformation (
            StringTable.GetString (98956));

        Title = StringTable.GetString (98634);
    }

    public override void ViewDidLoad ()
    {
        base.ViewDidLoad ();

        InsetsExtensions.SetInsetsPadding (
            ActivateView, ViewFlags.Clickable |
                ViewFlags.Focusable | ViewFlags.Selectable);

        CancelButton.Click += OnCancelClicked;

        UpdateButtonState ();
    }

    public override void ViewDidAppear (bool animated)
    {
        base.ViewDidAppear (animated);

        if (IsMovingToParentViewController) {
            if (NeedsScan) {
                Connector.StartScan (OnDeviceFound);
            } else {
                StartConnectLoop ();
            }
        }
    }

    public override bool BackPressed ()
    {
        Close ();

        return true;
    }

    void OnDeviceFound (EvbeFen.Android.BleDevice device)
    {
        // Devices whose Name differs from DeviceName with its prefix stripped are ignored, so
        // scanning goes on.
        var a = MessageParser.StripPrefix (DeviceName);

        if (device.Name != a) {
            return;
        }
        OnDeviceMatched ();
    }

    bool deviceFound;

    /// <summary>
    /// The deviceFound guard makes this run once even if the scan reports the device several times.
    /// </summary>
    void OnDeviceMatched ()
    {
        if (deviceFound) {
            return;
        }
        deviceFound = true;

        if (!NeedsScan) {
            Complete ();

            return;
        }
        Connector.StopScan ();

        // Each tick calls Complete, and after the first one Complete's finished guard turns later
        // ticks into no-ops.
        timeoutTask = DelayedTask.CreateRepeating (
            TimeSpan.FromSeconds (3), OnTimeout);
    }

    bool cancelled;
    bool finished;

    void Complete ()
    {
        if (finished) {
            return;
        }
        finished = true;

        UpdateButtonState ();

        System.Diagnostics.Trace.TraceInformation (
            StringTable.GetString (98687));

        Cancelled?.Invoke (this, null);
    }

    void OnCancelClicked (object sender, EventArgs e)
    {
        Close ();
    }

    async void Close ()
    {
        // Once Complete or an earlier Close has set finished, this returns at once, so Finished is
        // not raised after Complete.
        if (cancelled || finished) {
            return;
        }
        finished = true;
        cancelled = true;

        UpdateButtonState ();

        System.Diagnostics.Trace.TraceInformation (
            StringTable.GetString (98719));

        if (timeoutTask != null) {
            timeoutTask.Cancel ();
            timeoutTask = null;
        }

        // Cancelling the token ends the loop's pending delay, and awaiting the loop lets EndBatch
        // run before Finished is raised. The loop then skips OnDeviceMatched because cancelled is
        // already set.
        if (scanTask != null && !scanTask.IsCompleted) {
            ShowLoadingWithMessage (
                StringTable.GetString (98496));

            scanCancellation.Cancel ();

            await scanTask;

            HideHud ();
        }

        if (Connector.IsScanning) {
            Connector.StopScan ();
        }

        Finished?.Invoke (this, null);
    }

    CancellationTokenSource scanCancellation;

    void StartConnectLoop ()
    {
        scanCancellation = new CancellationTokenSource ();

        scanTask = ConnectLoopAsync ();
    }

    async Task ConnectLoopAsync ()
    {
        SettingsManager.Instance.BeginBatch ();

        while (true) {
            try {
                // Each attempt waits five seconds first, and any ConnectAsync failure other than
                // cancellation is swallowed and retried.
                await Task.Delay (5000, scanCancellation.Token);
                await SettingsManager.Instance.ConnectAsync (DeviceName);

                break;
            } catch (TaskCanceledException) {
                break;
            } catch (Exception) {
            }
        }

        SettingsManager.Instance.EndBatch ();

        // NeedsScan is false on this path, so OnDeviceMatched goes straight to Complete.
        if (!cancelled) {
            OnDeviceMatched ();
        }
    }

    Task scanTask;

    void UpdateButtonState ()
    {
        // The button stays enabled only until either ending has set finished.
        CancelButton.Enabled = !finished;
    }

    void OnTimeout (DelayedTask task)
    {
        Complete ();
    }

    DelayedTask timeoutTask;

    public DeviceScanScreen ()
    {
    }
}

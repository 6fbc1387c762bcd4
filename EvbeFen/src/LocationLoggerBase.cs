/*
 * Base for a HUD screen that records a log session and can tag its samples with GPS position. Init
 * takes the current session from SettingsManager as the controller and subscribes to its sample,
 * error and recording events. When GPS logging is on, it also gives the controller a callback that
 * returns the latest fix. Subclasses run a session by calling SetupLogging, then StartLogging, and
 * later StopLogging and TeardownLogging, and they react through the virtual hooks. All three
 * controller events are handled on the main thread, and samples are throttled before they reach
 * OnDataReceived.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using AndroidX.Core.App;
using EvbeFen.Android.Viewtiful;
using System;
using System.IO;
using static EvbeFen.Android.Viewtiful.ViewController;

internal abstract class LocationLoggerBase<TController> : HudViewControllerBase where TController : LogSessionController
{
    private TController controller;

    protected TController Controller
    {
        get
        {
            return controller;
        }
        private set
        {
            controller = value;
        }
    }

    /// <summary>
    /// Read from settings once, in Init; a later change to the setting has no effect until Init
    /// runs again.
    /// </summary>
    private bool logGpsCoordinates;

    protected bool LogGpsCoordinates
    {
        get
        {
            return logGpsCoordinates;
        }
        private set
        {
            logGpsCoordinates = value;
        }
    }

    /// <summary>
    /// Replaced as a whole on every fix or provider loss, so the sample-source callback always
    /// returns one consistent point.
    /// </summary>
    private GeoPoint currentLocation = new GeoPoint();

    protected GeoPoint CurrentLocation
    {
        get
        {
            return currentLocation;
        }
        private set
        {
            currentLocation = value;
        }
    }

    protected LocationLoggerBase()
    {
    }

    protected virtual void OnLoggingStateChanged(bool enabled)
    {
    }

    protected virtual void OnSessionStarted()
    {
    }

    protected virtual void OnSessionStopped()
    {
    }

    protected virtual void OnBeforeServiceStart()
    {
    }

    protected virtual void OnAfterServiceStop()
    {
    }

    /// <summary>
    /// Runs on the main thread. sampleIndex is the controller's SampleCount taken when the sample
    /// arrived, not when it is dispatched.
    /// </summary>
    protected virtual void OnDataReceived(ChannelConfig data, int sampleIndex)
    {
    }

    public override void Init()
    {
        base.Init();

        locationManager = (LocationManager)ApplicationContext.GetSystemService(Context.LocationService);

        locationListener = new LocationListener(this);

        LogGpsCoordinates = SettingsManager.Instance.Settings.GpsCoordinatesInLogFiles;

        // The cast throws InvalidCastException if the current session is not a TController.
        Controller = (TController)SettingsManager.Instance.CurrentSession;
        Controller.RowLimit = SettingsManager.Instance.Settings.MaxLogFileSize;

        Controller.SampleReceived += OnSampleReceived;
        Controller.ErrorOccurred += OnErrorOccurred;
        Controller.RecordingChanged += OnRecordingChanged;

        // Without GPS logging, the controller keeps whatever SampleSource it already had.
        if (LogGpsCoordinates)
        {
            Controller.SampleSource = GetCurrentLocation;
        }
    }

    /// <summary>
    /// Mirrors the subscriptions made in Init, so the controller no longer calls into this
    /// controller after it is deinitialised.
    /// </summary>
    public override void DeInit()
    {
        Controller.SampleReceived -= OnSampleReceived;
        Controller.ErrorOccurred -= OnErrorOccurred;
        Controller.RecordingChanged -= OnRecordingChanged;

        base.DeInit();
    }

    /// <summary>
    /// If permission is already granted, updates start at once. If the platform asks for a
    /// rationale, the dialog shows first and only "Grant" re-requests; "Cancel" leaves updates off.
    /// </summary>
    protected void RequestLocationPermission()
    {
        if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted)
        {
            StartLocationUpdates();
        }
        else if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation))
        {
            new AlertDialog.Builder(NavigationController.Activity)
                .SetTitle("Grant permission")
                .SetMessage("This application requires GPS permissions to comply with local laws.")
                .SetPositiveButton("Grant", (sender, e) => { AskForLocationPermission(); })
                .SetNegativeButton("Cancel", (sender, e) => { })
                .Create().Show();
        }
        else
        {
            AskForLocationPermission();
        }
    }

    /// <summary>
    /// Static in a generic class, so each closed TController type gets its own value, assigned
    /// once.
    /// </summary>
    private static int permissionRequestCode = AllocateRequestCode();

    protected void PauseLocationTracking()
    {
        StopLocationUpdates();
    }

    private void AskForLocationPermission()
    {
        RequestPermissions(
            new string[] { Android.Manifest.Permission.AccessFineLocation },
            permissionRequestCode);
    }

    protected override void PermissionsResultReceived(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
    {
        HandlePermissionResult(requestCode, permissions, grantResults);
    }

    public void HandlePermissionResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
    {
        if (requestCode == permissionRequestCode)
        {
            // Only the first result is checked, matching the single permission requested. A denial
            // does nothing here; UpdateStatusText reports the missing permission when it next
            // runs.
            if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
            {
                StartLocationUpdates();
            }
        }
    }

    protected void StartLogging()
    {
        // With no parameters, nothing starts: no session counter bump, no hooks and no
        // keep-screen-on.
        if (Controller.Parameters.Length == 0)
        {
            return;
        }

        // Bumping the counter makes any dispatch still queued from the previous session see a
        // mismatch and drop its sample.
        sessionCounter++;

        // A stale dispatch returns before clearing this flag, so it is reset here to keep it from
        // blocking the new session's samples.
        isDispatching = false;

        Controller.Start3();

        OnSessionStarted();

        SetKeepScreenOn(true);
    }

    protected void StopLogging()
    {
        Controller.Stop3();

        OnSessionStopped();

        SetKeepScreenOn(false);
    }

    /// <summary>
    /// The file must be opened before the foreground service starts; TeardownLogging undoes these
    /// steps in reverse order.
    /// </summary>
    protected void SetupLogging()
    {
        var manager = SettingsManager.Instance;
        var fileName = LogFiles.BuildFileName(FileKind.Log);
        var settings = LogFiles.BuildSettingsMap(manager.CurrentVehicle, manager.ItemStates, manager.ReadValue, manager.ItemNames, manager.HasDemoVehicle);

        Controller.Open(fileName, settings);

        OnBeforeServiceStart();

        StartService(new Intent(ApplicationContext, typeof(ForegroundNotificationService)));
    }

    protected void TeardownLogging()
    {
        StopService(new Intent(ApplicationContext, typeof(ForegroundNotificationService)));

        Controller.Close();

        OnAfterServiceStop();
    }

    private void OnSampleReceived(object sender, ChannelConfig data)
    {
        bool proceed = true;
        // Captured on the sample's own thread, so the index passed on matches arrival even if the
        // main thread runs later.
        var tStart = Controller.SampleCount;

        if (SettingsManager.Instance.IsReady)
        {
            proceed = false;
        }

        // Only one dispatch is queued at a time; samples arriving meanwhile are dropped, not
        // queued.
        if (isDispatching)
        {
            proceed = false;
        }
        else
        {
            // lastDispatchTime starts at its default, so the first sample always passes. For
            // example, a sample 60 ms after the last dispatch finished is dropped, while one at
            // 120 ms goes through.
            var lastInvoked = (DateTime.Now - lastDispatchTime);
            if (lastInvoked.TotalMilliseconds < 100)
            {
                proceed = false;
            }
        }

        if (proceed)
        {
            isDispatching = true;
            // Records which session queued this dispatch, so a sample from a stopped and restarted
            // session is discarded.
            var tapCount = sessionCounter;
            AppHost.RunOnMainThread(() => {
                if (Controller.IsRunning)
                {
                    if (sessionCounter != tapCount)
                    {
                        return;
                    }

                    OnDataReceived(data, Convert.ToInt32(tStart));
                }

                // Set after the hook returns, so the 100 ms gap is measured from the end of
                // handling, not from the sample's arrival.
                lastDispatchTime = DateTime.Now;
                isDispatching = false;
            });
        }
    }

    private void OnErrorOccurred(object sender, Exception error)
    {
        // Cleanup runs on the main thread. The file is closed and the service stopped before
        // recording is stopped.
        AppHost.RunOnMainThread(() => {
            if (SettingsManager.Instance.HasSession)
            {
                if (Controller.IsOpen)
                {
                    TeardownLogging();
                }

                if (Controller.IsRunning)
                {
                    StopLogging();
                }
            }

            if (SettingsManager.Instance.IsReady)
            {
                ShowNotification("Log Switch", "Performance logging stopped");
            }

            if (NavigationController != null)
            {
                var m = error.Message;

                // IOException and TransportException get fixed messages; any other error shows its
                // own Message.
                if (error is IOException)
                {
                    m = "I/O write error";
                }
                else if (error is TransportException)
                {
                    m = "Bluetooth link was lost";
                }

                ShowMessage(m);
            }

            if (SettingsManager.Instance.HasSession)
            {
                // Only SystemExceptions other than IOException are reported, together with the
                // item names, result state and channel description.
                if (error is SystemException)
                {
                    if (!(error is IOException))
                    {
                        var manager = SettingsManager.Instance;
                        var metadata = Controller.BuildMetadata(manager.ItemNames, manager.ResultState.IsValid, manager.ResultState.Code);
                        metadata[nameof(Controller.DescribeChannels)] = Controller.DescribeChannels();
                        Diagnostics2.ReportException(error, metadata);
                    }
                }
            }
        });
    }

    private void OnRecordingChanged(object sender, bool recording)
    {
        AppHost.RunOnMainThread(() => {
            if (SettingsManager.Instance.HasSession)
            {
                OnLoggingStateChanged(recording);
            }
        });
    }

    private GeoPoint GetCurrentLocation()
    {
        return CurrentLocation;
    }

    private LocationManager locationManager;

    private LocationListener locationListener;

    private bool isListening = false;

    private float accuracy;

    /// <summary>
    /// The status text shows the fix's position and accuracy, so it is redrawn at every fix.
    /// </summary>
    public void UpdateLocation(Android.Locations.Location location)
    {
        // Accuracy is kept apart from the point because only the status text uses it.
        CurrentLocation = new GeoPoint(location.Latitude, location.Longitude, location.Altitude);
        accuracy = location.Accuracy;

        UpdateStatusText();
    }

    public void HandleProviderEnabled()
    {
        UpdateStatusText();
    }

    public void HandleProviderDisabled()
    {
        // Clears the fix, so the sample source stops returning the last known position once GPS is
        // off.
        CurrentLocation = new GeoPoint();
        UpdateStatusText();
    }

    private void StartLocationUpdates()
    {
        if (!isListening)
        {
            // Asks the GPS provider for updates at most every 500 ms, with no minimum distance.
            // The isListening guard keeps the listener from being registered twice.
            locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 500, 0, locationListener);

            isListening = true;

            UpdateStatusText();
        }
    }

    private void StopLocationUpdates()
    {
        if (isListening)
        {
            // Cleared before removal, so a later StartLocationUpdates registers again.
            isListening = false;

            locationManager.RemoveUpdates(locationListener);
        }
    }

    protected void UpdateStatusText()
    {
        // Skipped while detached, since there is no subtitle to set.
        if (!IsAttachedToActivity)
        {
            return;
        }

        string m;
        Android.Graphics.Color c;

        // Checks run in order: provider off, then permission missing, then the fix state. So "GPS
        // is turned off" wins even when permission is also missing.
        if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
        {
            m = "GPS is turned off";
            c = PrimaryColor;
        }
        else if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
        {
            m = "GPS permission denied";
            c = PrimaryColor;
        }
        else
        {
            // A NaN latitude counts as no fix.
            if (!double.IsNaN(CurrentLocation.Latitude))
            {
                m = string.Format("({0}, {1})\nACCURACY: {2:0.0}m", CurrentLocation.Latitude, CurrentLocation.Longitude, accuracy);
                c = TertiaryColor;
            }
            else
            {
                m = "Fix Lost";
                c = Android.Graphics.Color.Orange;
            }
        }

        SetSubtitle(m, c);
    }

    protected virtual void SetSubtitle(string text, Android.Graphics.Color color)
    {
        var s = new SpannableString(text);
        // The colour span covers the whole text, from 0 to its length.
        s.SetSpan(new ForegroundColorSpan(color), 0, text.Length, 0);
        SubtitleFormatted = s;
    }

    /// <summary>
    /// Derives from Java.Lang.Object so Android can call it through the Java ILocationListener
    /// interface; it forwards each callback to its owner.
    /// </summary>
    private class LocationListener : Java.Lang.Object, ILocationListener
    {
        private readonly LocationLoggerBase<TController> owner;

        public LocationListener(LocationLoggerBase<TController> loggerBase)
        {
            LocationLoggerBase<TController> b = loggerBase;
            if (loggerBase == null)
            {
                throw new ArgumentNullException();
            }

            owner = b;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            owner.UpdateLocation(location);
        }

        public void OnProviderDisabled(string provider)
        {
            owner.HandleProviderDisabled();
        }

        public void OnProviderEnabled(string provider)
        {
            owner.HandleProviderEnabled();
        }

        /// <summary>
        /// Status changes are ignored; only fixes and provider enable or disable change the
        /// display.
        /// </summary>
        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }
    }

    private void ShowNotification(string title, string text)
    {
        var builder = new NotificationCompat.Builder(ApplicationContext, ChannelIds.DataLog);

        var z = builder.SetContentTitle(title)
            .SetContentText(text)
            .SetSmallIcon(Resource.Drawable.actionbaricon_transparent)
            .Build();
        NotificationManager n = (NotificationManager)ApplicationContext.GetSystemService(Context.NotificationService);

        // Posting under the same id replaces any earlier notification with that id instead of
        // stacking a new one.
        n.Notify(101, z);
    }

    /// <summary>
    /// Set when a sample is queued to the main thread and cleared when that dispatch finishes.
    /// </summary>
    private bool isDispatching = false;

    private DateTime lastDispatchTime;

    /// <summary>
    /// Bumped by each StartLogging and compared inside queued dispatches to drop samples from an
    /// earlier session.
    /// </summary>
    private int sessionCounter = 0;
}

/*
 * Couples a shared GPS CSV logger with Android location updates for a host activity. On first
 * create the tracker takes the logger from LoggingPreferencesManager, subscribes to its sample,
 * error and recording events, and can hand it a callback that returns the latest fix. The nested
 * listener feeds location changes back into that fix and into the action bar status text.
 * Subclasses drive the lifecycle through StartLoggingService, StartLogging and their Stop
 * counterparts, and react through the virtual hooks. Each logger event handler posts its work
 * through Dispatcher, and samples are throttled before they reach OnSampleAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;

/// <summary>
/// Generic over the concrete logger and activity types, so subclasses get a typed Writer and
/// Activity; they customise behaviour by overriding the empty hooks below.
/// </summary>
internal class LocationTracker<TLogger, TActivity> : ActivityHostBase<TActivity> where TLogger : GpsCsvLogger where TActivity : Activity
{
    #region Internal variable
    /// <summary>
    /// Request code of the location permission request.
    /// </summary>
    private const int LocationPermissionRequestCode = 0;
    /// <summary>
    /// Incremented each time logging starts, so that samples of an earlier run are dropped.
    /// </summary>
    private int loggingGeneration = 0;
    /// <summary>
    /// Set when a sample is posted to the dispatcher and cleared when that delivery runs; while
    /// set, every new sample is dropped.
    /// </summary>
    private bool sampleInFlight = false;
    /// <summary>
    /// Time the last sample finished delivery, not when it arrived; it starts at DateTime's
    /// default, so the first sample always passes the 100 ms gap check.
    /// </summary>
    private System.DateTime lastSampleTime;
    /// <summary>
    /// Location manager.
    /// </summary>
    private LocationManager locationManager = null;
    /// <summary>
    /// Location listener.
    /// </summary>
    private LocationListener locationListener = null;
    /// <summary>
    /// True while location updates are requested.
    /// </summary>
    private bool isReceivingUpdates = false;

    /// <summary>
    /// The log writer.
    /// </summary>
    private TLogger writer; protected TLogger Writer { get { return writer; } private set { writer = value; } }

    /// <summary>
    /// Whether log gps coordinates in log files.
    /// </summary>
    private bool logGpsCoordinates; protected bool LogGpsCoordinates { get { return logGpsCoordinates; } private set { logGpsCoordinates = value; } }

    /// <summary>
    /// The latest gps location information.
    /// </summary>
    private GeoCoordinate currentFix = new GeoCoordinate(); protected GeoCoordinate CurrentFix { get { return currentFix; } private set { currentFix = value; } }
    #endregion

    #region Protected methods
    /// <summary>
    /// Called on the dispatcher with the writer's recording state, and only while the preferences
    /// report a device.
    /// </summary>
    protected virtual void OnLoggingToggled(bool isLogging) { }
    protected virtual void OnLoggingStarted() { }
    protected virtual void OnLoggingStopped() { }
    protected virtual void OnServiceStarted() { }
    protected virtual void OnServiceStopped() { }
    /// <summary>
    /// Receives a throttled sample along with the writer's QueuedCount, read when the sample was
    /// logged.
    /// </summary>
    protected virtual void OnSampleAvailable(TimingProfile sample, int index) { }
    #endregion

    #region Internal methods
    protected override void OnFirstCreate()
    {
        base.OnFirstCreate();
        // The writer is the device object held by the preferences singleton; the cast through
        // object throws InvalidCastException if that device is not a TLogger.
        this.Writer = (TLogger)(object)LoggingPreferencesManager.Instance.Device;
        this.LogGpsCoordinates = LoggingPreferencesManager.Instance.Settings.GpsCoordinatesInLogFiles;

		this.Writer.SampleLogged += OnSampleLogged;
		this.Writer.ErrorOccurred += OnErrorOccurred;
		this.Writer.RecordingChanged += OnRecordingChanged;
        this.Writer.MaxRows = LoggingPreferencesManager.Instance.Settings.MaxLogFileSize;
        // Without the setting, this class gives the writer no GPS source.
        if (this.LogGpsCoordinates)
            this.Writer.GpsSource = GetCurrentFix;
    }
    protected override void OnFinalDestroy()
    {
        // Unsubscribes the handlers attached in OnFirstCreate before the base method runs, so they
        // are not left attached to the shared writer.
        this.Writer.ErrorOccurred -= OnErrorOccurred;
        this.Writer.RecordingChanged -= OnRecordingChanged;
        this.Writer.SampleLogged -= OnSampleLogged;
        base.OnFinalDestroy();
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Must run before UpdateStatusText or the start and stop update methods, which all use
    /// locationManager. If permission is held, updates start at once; otherwise either a rationale
    /// dialog or a direct request follows.
    /// </summary>
    protected void InitializeLocation()
    {
        this.locationManager = (LocationManager)this.Activity.GetSystemService(ResourceText.GetString(860843));
        this.locationListener = new LocationListener(this);
        this.UpdateStatusText();
        if (ContextCompat.CheckSelfPermission(this.Activity, ResourceText.GetString(860834)) == Permission.Granted)
        {
            this.StartLocationUpdates();
            return;
        }
        if (ActivityCompat.ShouldShowRequestPermissionRationale(this.Activity, ResourceText.GetString(860834)))
        {
			new AlertDialog.Builder(this.Activity).SetTitle(ResourceText.GetString(860794))
				.SetMessage(ResourceText.GetString(860769))
				.SetPositiveButton(ResourceText.GetString(860706), OnPermissionRationaleAccepted)
				.SetNegativeButton(ResourceText.GetString(860711), delegate { })
				.Create().Show();
            return;
        }
        this.RequestLocationPermission();
    }
    /// <summary>
    /// Does nothing if updates are not active, because StopLocationUpdates checks
    /// isReceivingUpdates.
    /// </summary>
    protected void PauseLocationUpdates()
    {
        this.StopLocationUpdates();
    }
    private void RequestLocationPermission()
    {
        ActivityCompat.RequestPermissions(this.Activity, new string[] { ResourceText.GetString(860700) }, LocationPermissionRequestCode);
    }
    /// <summary>
    /// The host activity must forward its permission results here. Only the first result is read; a
    /// denial or an empty array, as on a cancelled request, leaves updates off.
    /// </summary>
    public void HandlePermissionResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
        if (requestCode == LocationPermissionRequestCode)
        {
            if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                this.StartLocationUpdates();
        }
    }

    protected void StartLogging()
    {
        // With no log parameters configured, nothing starts and no hook fires.
        if (!this.Writer.LogParams.Any()) return;

        // Deliveries already posted capture the old generation, so they are skipped once this
        // changes.
        this.loggingGeneration++;

        // Clears a flag that a skipped delivery of an earlier run may have left set, which would
        // otherwise block every later sample.
        this.sampleInFlight = false;
        this.Writer.StartRecording();
        this.OnLoggingStarted();
        this.Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
	}

	protected void StopLogging()
    {
        this.Writer.StopRecording();
        this.OnLoggingStopped();
        this.Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
	}

	/// <summary>
	/// Opens the file before starting the foreground service; StopLoggingService undoes this in
	/// reverse order.
	/// </summary>
	protected void StartLoggingService()
    {
        string filePath = TuningFiles.BuildTimestampedPath(ProcessingStep.Step0);
        Dictionary<string, string> metadata = TuningFiles.BuildMetadata
            (
            LoggingPreferencesManager.Instance.Catalog, LoggingPreferencesManager.Instance.Records,
            LoggingPreferencesManager.Instance.SelectedName, LoggingPreferencesManager.Instance.CalibrationIds,
            LoggingPreferencesManager.Instance.IsDemoVehicle
            );
        this.Writer.OpenLogFile(filePath, metadata);
        this.OnServiceStarted();
        this.Activity.StartService(new Intent(this.Activity, typeof(SilentForegroundService)));
	}
	protected void StopLoggingService()
    {
        this.Activity.StopService(new Intent(this.Activity, typeof(SilentForegroundService)));
        this.Writer.CloseFile();
        this.OnServiceStopped();
    }

    private void OnSampleLogged(object sender, TimingProfile sample)
    {
        bool deliver = true;

        // At most one sample is delivered to the UI at a time and at most one per 100 ms; later
        // samples are discarded rather than queued. Nothing is delivered in the background.
        if (LoggingPreferencesManager.Instance.IsInBackground) deliver = false;
        if (this.sampleInFlight) deliver = false;
        // Example: if the last delivery finished at 12.050 s and a sample arrives at 12.120 s, the
        // 70 ms gap is under 100 ms, so the sample is dropped.
        if (deliver) { if ((System.DateTime.Now - this.lastSampleTime).TotalMilliseconds < 100d) deliver = false; }

        if (deliver) { this.sampleInFlight = true; }
        else return;

        // Index and generation are captured now, on the logging side, not when the posted delegate
        // runs.
        int index = this.Writer.QueuedCount;
        int generation = this.loggingGeneration;
        Dispatcher.Post(delegate
        {
            // A skipped delivery returns before clearing sampleInFlight, so the flag stays set
            // until StartLogging resets it.
            if (!this.Writer.IsRunning) return;
            if (generation != this.loggingGeneration) return;
            this.OnSampleAvailable(sample, index);
            this.lastSampleTime = System.DateTime.Now;
            this.sampleInFlight = false;
        });
    }
	/// <summary>
	/// On the dispatcher, closes the file and stops the service if a file is open, stops logging,
	/// then reports the error.
	/// </summary>
	private void OnErrorOccurred(object sender, Exception error)
	{
        Dispatcher.Post(delegate
        {
			if (LoggingPreferencesManager.Instance.HasDevice)
			{
				if (this.Writer.IsOpen) this.StopLoggingService();
				this.StopLogging();
			}

			// The notification is added only in the background; the dialog is shown either way.
			if (LoggingPreferencesManager.Instance.IsInBackground) this.ShowNotification(ResourceText.GetString(861052), ResourceText.GetString(861024));

			string titleString = ResourceText.GetString(860969);
			string messageString = error.Message;
			new AlertDialog.Builder(this.Activity).SetTitle(titleString).SetMessage(messageString).Create().Show();
		});
	}
	private void OnRecordingChanged(object sender, bool isLogging)
	{
        Dispatcher.Post(delegate
		{
			if (LoggingPreferencesManager.Instance.HasDevice) this.OnLoggingToggled(isLogging);
		});
	}

    private GeoCoordinate GetCurrentFix() { return this.CurrentFix; }

    /// <summary>
    /// The status text is refreshed only on the first fix after having none, since later fixes do
    /// not change its result.
    /// </summary>
    public void UpdateLocation(Location location)
    {
        bool isLastesGpsLocationNaN = Double.IsNaN(this.CurrentFix.Latitude);
        this.CurrentFix = new GeoCoordinate(location.Latitude, location.Longitude, location.Altitude);

        if (isLastesGpsLocationNaN) this.UpdateStatusText();
    }
    public void HandleProviderEnabled()
    {
        this.UpdateStatusText();
    }
    public void HandleProviderDisabled()
    {
        // Replaces the fix with a parameterless GeoCoordinate, the same value the field starts
        // with.
        this.CurrentFix = new GeoCoordinate();
        this.UpdateStatusText();
    }

    private void StartLocationUpdates()
    {
        if (!this.isReceivingUpdates)
        {
            // Requests updates at most every 500 ms with no minimum distance; the flag prevents
            // registering the listener twice.
            this.locationManager.RequestLocationUpdates(ResourceText.GetString(861172), 500, 0, this.locationListener);
            this.isReceivingUpdates = true;
            this.UpdateStatusText();
        }
    }
    private void StopLocationUpdates()
    {
        if (this.isReceivingUpdates)
        {
            this.locationManager.RemoveUpdates(this.locationListener);
            this.isReceivingUpdates = false;
        }
    }
    /// <summary>
    /// The checks run in priority order: provider disabled, then missing permission, then whether a
    /// fix exists. The first failing check picks the text and colour: red for the first two, light
    /// gray with a fix, orange while waiting.
    /// </summary>
    protected void UpdateStatusText()
    {
        bool providerEnabled = this.locationManager.IsProviderEnabled(ResourceText.GetString(861160));
        bool permissionGranted = ContextCompat.CheckSelfPermission(this.Activity, ResourceText.GetString(861164)) == Permission.Granted;
        bool noFix = Double.IsNaN(this.CurrentFix.Latitude);

        {
            string text; Android.Graphics.Color color;

            if (!providerEnabled) { text = ResourceText.GetString(861074); color = Android.Graphics.Color.Red; }
            else if (!permissionGranted) { text = ResourceText.GetString(861088); color = Android.Graphics.Color.Red; }
            else if (!noFix) { text = ResourceText.GetString(861111); color = Android.Graphics.Color.LightGray; }
            else { text = ResourceText.GetString(861124); color = Android.Graphics.Color.Orange; }

            Android.Text.SpannableString span = new Android.Text.SpannableString(text);
            // The colour span covers the whole text.
            span.SetSpan(new Android.Text.Style.ForegroundColorSpan(color), 0, span.Length(), 0);
            this.Activity.ActionBar.SubtitleFormatted = span;
        }
    }

    private void ShowNotification(string title, string text)
    {
        Notification notification = new AndroidX.Core.App.NotificationCompat.Builder(this.Activity, LabelProvider.ChannelId)
            .SetContentTitle(title)
            .SetContentText(text)
            .SetSmallIcon(2131099689)
            .Build();

        NotificationManager notificationManager = (NotificationManager)this.Activity.GetSystemService(ResourceText.GetString(861057));
        // A fixed id, so a later notification replaces an earlier one instead of stacking.
        notificationManager.Notify(101, notification);
    }
    private void OnPermissionRationaleAccepted(object sender, Android.Content.DialogClickEventArgs e) { this.RequestLocationPermission(); }
    #endregion

    #region Private class

    /// <summary>
    /// Listener class for gps.
    /// </summary>
    private class LocationListener : Java.Lang.Object, ILocationListener
    {
        /// <summary>
        /// Tracker that receives every callback; it is set once in the constructor.
        /// </summary>
        private readonly LocationTracker<TLogger, TActivity> owner;
        public LocationListener(LocationTracker<TLogger, TActivity> owner)
        {
            // Throws if no owner is given, since every callback dereferences it.
            if (owner == null) throw new System.ArgumentNullException();
            this.owner = owner;
        }
		public void OnLocationChanged(Location location) { owner.UpdateLocation(location); }
		public void OnProviderDisabled(string provider) { owner.HandleProviderDisabled(); }
        public void OnProviderEnabled(string provider) { owner.HandleProviderEnabled(); }
        /// <summary>
        /// Status changes are ignored; only location and provider enable or disable events reach
        /// the tracker.
        /// </summary>
        public void OnStatusChanged(string provider, Availability status, Bundle extras) { }
    }

    #endregion
}

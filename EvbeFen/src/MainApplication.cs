/*
 * Sets up the Android app process at startup: OnCreate starts logging, then crash reporting,
 * routes diagnostic events to App Center, and prepares directories, web client settings, a
 * notification channel and default colors. A nested lifecycle watcher counts started activities.
 * When the count reaches zero, it starts a two-second countdown. Only if the countdown finishes
 * does it tell the logging preferences manager the app is in the background, and it reports the
 * return when an activity next starts.
 */
using Android.App;
using Android.OS;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

[Application(Debuggable = false)]
class MainApplication : Application
{
    public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        Dispatcher.Initialize(this);

        LogFile.InitializeLogging();

        // Crash reports attach the previous run's log, since the crashed process can no longer
        // send its own; with no log, an empty array is returned instead of null.
        Crashes.GetErrorAttachments = (ErrorReport report) =>
        {

            string text = LogFile.ReadPreviousLog();
            if (text == null)
                return new ErrorAttachmentLog[0];
            return new ErrorAttachmentLog[]
            {
            ErrorAttachmentLog.AttachmentWithText(text, "EvbeFenLogFile.txt")
            };
        };

        // Logging starts before App Center so the attachment callbacks can read log files, and
        // the callback is set before it, as App Center sends a pending crash report once started.
        AppCenter.Start("{APP_CENTER_APP_SECRET}",
               typeof(Analytics), typeof(Crashes));

        AssetLoader.RunAssetTask(this, ResourceText.GetString(849672));

        ReflectiveWatcher.StartWatcher();

        Diagnostics2.MessageReported += Analytics.TrackEvent;

        // Reported exceptions attach the current log instead, because the process is still
        // running; with no log text the error is still tracked, just without attachments.
        Diagnostics2.ExceptionReported += (Exception exception, IDictionary<string, string> properties) =>
        {
            string text = LogFile.ReadCurrentLog();
            ErrorAttachmentLog[] attachments = new ErrorAttachmentLog[0];
            if (text != null)
                attachments = new ErrorAttachmentLog[]
                {
                ErrorAttachmentLog.AttachmentWithText(text, ResourceText.GetString(849075))
                };
            Crashes.TrackError(exception, properties, attachments);
        };

        TuningFiles.EnsureDirectories();

        // For example, a Dispatcher.Version of 2.1 gives the user agent Beta_2.1.
        WebFileClientBase.UserAgent = "Beta_" + Dispatcher.Version;
        WebFileClientBase.Credentials = CredentialCacheBuilder.BuildCredentialCache();

        RegisterActivityLifecycleCallbacks(new BackgroundWatcher());

        (this).CreateNotificationChannels();

        EvbeFen.Android.CircularProgressBar.DefaultBarFillColor = ResultColors.SuccessColor;
        EvbeFen.Android.CircularProgressBar.DefaultValueTextColor = ResultColors.SuccessColor;

        // The provider is assigned before OnReset, so the reset runs with USB connections
        // available.
        LoggingPreferencesManager.Instance.Connections = new UsbDeviceProvider(this);
        LoggingPreferencesManager.Instance.OnReset();

        DebugFlagLauncher.StartIfDebuggable(this);

    }


    void CreateNotificationChannels()
    {
        NotificationChannel channel = null;
        // Channels exist only from API 26 (BuildVersionCodes.O); on older devices this method does
        // nothing.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
            channel = new NotificationChannel(LabelProvider.ChannelId, "General Notifications", NotificationImportance.Default);
            channel.Description = ResourceText.GetString(849138);

            (((NotificationManager)this.GetSystemService(ResourceText.GetString(849096))))
            .CreateNotificationChannel(channel);
        }

    }

    sealed class BackgroundWatcher : Java.Lang.Object, IActivityLifecycleCallbacks
    {
        int startedActivities = 0;
        CountDownTimer backgroundTimer;
        /// <summary>
        /// Set only by a finished timeout, so quick switches between activities never reach
        /// EnterBackground.
        /// </summary>
        bool inBackground = false;




        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {

        }

        public void OnActivityDestroyed(Activity activity)
        {


        }

        public void OnActivityPaused(Activity activity)
        {

        }

        public void OnActivityResumed(Activity activity)
        {

        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {

        }

        public void OnActivityStarted(Activity activity)
        {
            // A start during the countdown cancels it, so no background transition is reported.
            startedActivities++;

            CancelBackgroundTimer();

            // This runs only once per background episode, after a completed timeout has set the
            // flag.
            if (inBackground)
            {

                inBackground = false;
                LoggingPreferencesManager.Instance.LeaveBackground();
            }

        }

        public void OnActivityStopped(Activity activity)
        {
            startedActivities--;
            // For example, if B starts before A stops, the count goes 2 to 1 and no timer starts;
            // only when the last activity stops does it reach 0.
            if (startedActivities == 0)
                StartBackgroundTimer();
        }

        public void OnBackgroundTimeout()
        {
            // Clearing the field keeps a later CancelBackgroundTimer from cancelling a timer that
            // has already finished.
            this.backgroundTimer = null;

            inBackground = true;
            LoggingPreferencesManager.Instance.EnterBackground();

        }

        void StartBackgroundTimer()
        {
            this.backgroundTimer = new BackgroundTimer(this);
            this.backgroundTimer.Start();

        }

        void CancelBackgroundTimer()
        {
            if (this.backgroundTimer != null)
            {
                this.backgroundTimer.Cancel();
                this.backgroundTimer = null;
            }
        }


        sealed class BackgroundTimer : CountDownTimer
        {
            BackgroundWatcher watcher;



            /// <summary>
            /// Counts down 2000 ms with 1000 ms ticks; ticks are ignored and only OnFinish acts.
            /// </summary>
            public BackgroundTimer(BackgroundWatcher watcher) : base(2000, 1000)
            {
                this.watcher = watcher;
            }


            public override void OnFinish()
            {
                this.watcher.OnBackgroundTimeout();
            }

            public override void OnTick(long millisUntilFinished)
            {

            }
        }

    }


}

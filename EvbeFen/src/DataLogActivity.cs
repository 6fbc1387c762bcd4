/*
 * Drives a data-logging screen: it lists the chosen log parameters with their latest readings, and
 * lets the user start or stop a logging service, mark events and reload the parameter selection.
 * The activity hands permission results to its nested presenter, which does the work. Parameters
 * are loaded once in OnFirstCreate (from preferences, then unit conversion, then filtering, then
 * into Writer), and OnCreateWithState builds the views and the adapter from them. Callbacks from
 * the base class then update the adapter, buttons and progress bar. timingProfile and isLoading
 * keep the last sample and loading flag so a rebuilt view can show them again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using EvbeFen.Logging;

[Activity(Label = "Data Log")]
class DataLogActivity : PresenterActivity
{
    /// <summary>
    /// The base class creates the presenter from this type, and the cast in
    /// OnRequestPermissionsResult relies on it being DataLogFragment.
    /// </summary>
    protected override Type PresenterType => typeof(DataLogFragment);

    /// <summary>
    /// The base implementation is not called; the presenter alone handles the result.
    /// </summary>
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) {
        ((DataLogFragment)Presenter).HandlePermissionResult(requestCode, permissions, grantResults);
    }

    class DataLogFragment : LocationTracker<GpsCsvLogger, DataLogActivity>
    {
        LogParam[] logParams;
        /// <summary>
        /// Latest sample from OnSampleAvailable, kept so a rebuilt adapter can show values before
        /// the next sample arrives.
        /// </summary>
        TimingProfile timingProfile;
        LogParamReadingAdapter adapter;
        /// <summary>
        /// Last flag from OnLoggingToggled, read by UpdateProgress.
        /// </summary>
        Boolean isLoading;

        protected override void OnFirstCreate() {
            base.OnFirstCreate();
            LoadLogParams();
        }

        protected override void OnCreateWithState(Bundle savedInstanceState) {
            ListView listView;
            Button historyButton;

            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.activity_data_log);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

            // logParams must already be set by LoadLogParams; a null timingProfile means no sample
            // yet, so the list starts without values.
            adapter = new LogParamReadingAdapter(Activity, logParams);
            if (timingProfile != null) {
                adapter.SetValues(timingProfile);
            }

            listView = Activity.FindViewById<ListView>(Resource.Id.log_list_view);
            listView.Adapter = adapter;
            listView.AddFooterView(Activity.LayoutInflater.Inflate(Resource.Layout.activity_data_log_footer, null));

            // The button toggles on Writer.IsOpen, and UpdateButtons later changes its text and
            // tint to match the new state.
            Activity.FindViewById<Button>(Resource.Id.download_button).Click += (o, args) =>
            {
                if (Writer.IsOpen) {
                    StopLoggingService();
                }
                else {
                    StartLoggingService();
                }
            };
            Activity.FindViewById<Button>(Resource.Id.select_button).Click += (o, args) => {
                // This button is enabled only while Writer.IsOpen, as set in UpdateButtons.
                Writer.IncrementEventCount();
                Activity.ShowSuccessMessage(ResourceText.GetString(845809));
            };

            historyButton = Activity.FindViewById<Button>(Resource.Id.history_button);
            // The history button exists only in some layouts, so its handler and the list header
            // are added only when it is found.
            if (historyButton != null) {
                historyButton.Click += (o, args) => Writer.FlushQueue();
                listView.AddHeaderView(Activity.LayoutInflater.Inflate(Resource.Layout.activity_data_log_header_history, null));
            }

            UpdateButtons();
            UpdateProgress();

            // On API level 21 and below the text color is set explicitly.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.Lollipop) {
                Activity.FindViewById<Button>(Resource.Id.download_button).SetTextColor(Activity.Resources.GetColor(Android.Resource.Color.PrimaryTextLight));
            }

            // Location and logging start only on a fresh start; when the view is rebuilt, only the
            // status text is refreshed.
            if (Activity.IsFreshStart) {
                if (LogGpsCoordinates) {
                    InitializeLocation();
                }

                StartLogging();
            }
            else if (LogGpsCoordinates) {
                UpdateStatusText();
            }
        }

        protected override void OnDestroyed() {
            // Logging stops and location updates pause only when the activity is finishing, so a
            // destroy for recreation leaves them running; the adapter is detached in every case.
            if (Activity.IsFinishing) {
                StopLogging();

                if (LogGpsCoordinates) {
                    PauseLocationUpdates();
                }
            }

            Activity.FindViewById<ListView>(Resource.Id.log_list_view).Adapter = null;
            base.OnDestroyed();
        }

        public override Boolean OnCreateOptionsMenu(IMenu menu) {
            Activity.MenuInflater.Inflate(Resource.Menu.action_data_log, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override Boolean OnPrepareOptionsMenu(IMenu menu) {
            // The menu is shown only while IsBusy is false. The OnServiceStarted and
            // OnServiceStopped overrides toggle that flag and invalidate the menu so that this check
            // runs again.
            if (base.OnPrepareOptionsMenu(menu) && !IsBusy) {
                return true;
            }

            return false;
        }

        public override Boolean OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId) {
                case Resource.Id.logfiles_info:
                    // Request code 0; the result returns through OnActivityResult.
                    Activity.StartActivityOnce(typeof(SelectParametersActivity), 0);
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
            // A cancelled selection leaves the current logging and list unchanged.
            if (resultCode != Result.Ok) {
                return;
            }

            // The running writer stops before LoadLogParams replaces its channels; then the cached
            // profile is cleared so old values don't show against the new parameter list, and
            // logging restarts.
            if (Writer.IsRunning) {
                StopLogging();
            }

            LoadLogParams();

            adapter = new LogParamReadingAdapter(Activity, logParams);
            Activity.FindViewById<ListView>(Resource.Id.log_list_view).Adapter = adapter;
            timingProfile = null;
            adapter.SetValues(null);
            StartLogging();
        }

        protected override void OnLoggingToggled(Boolean loading) {
            isLoading = loading;

            UpdateProgress();
        }

        protected override void OnLoggingStarted() {
            UpdateButtons();
        }

        protected override void OnLoggingStopped() {
            UpdateButtons();
        }

        protected override void OnServiceStarted() {
            UpdateButtons();
            // InvalidateOptionsMenu makes OnPrepareOptionsMenu run again with the new IsBusy
            // value.
            IsBusy = true;
            Activity.InvalidateOptionsMenu();
        }

        protected override void OnServiceStopped() {
            UpdateButtons();
            IsBusy = false;
            Activity.InvalidateOptionsMenu();
        }

        protected override void OnSampleAvailable(TimingProfile profile, int errorCount) {
            timingProfile = profile;

            adapter.SetValues(profile);
            // The error count is formatted into the note; UpdateButtons replaces it with fixed
            // text when the writer is not running.
            Activity.FindViewById<TextView>(Resource.Id.errorOverviewNote).Text = string.Format(ResourceText.GetString(845323), errorCount);
        }

        /// <summary>
        /// This runs in OnFirstCreate, before the view exists, so logParams is ready when
        /// OnCreateWithState builds the adapter.
        /// </summary>
        void LoadLogParams() {
            // Units are applied before filtering, and logParams is read back from Writer rather
            // than taken from the messages.
            LogMessage[] messages = ConvertUnits(LoggingPreferencesManager.Instance.LoadSelectionsFromPreferences());

            Writer.Channels = FilterNonEmpty(messages);
            logParams = Writer.LogParams;
        }

        void UpdateButtons() {
            bool enabled;
            bool download;
            Button downloadButton;
            Button historyButton;

            // Example: running and open gives an enabled button with the stop text and error tint,
            // an enabled select button and a hidden toolbar; open but not running shows the same
            // text, tint and toolbar state, but the button is disabled.
            enabled = Writer.IsRunning;
            download = Writer.IsOpen;

            downloadButton = Activity.FindViewById<Button>(Resource.Id.download_button);
            downloadButton.Enabled = enabled;
            downloadButton.Text = download ? ResourceText.GetString(845318) : ResourceText.GetString(845312);
            downloadButton.BackgroundTintList = ColorStateList.ValueOf(download ? ResultColors.ErrorColor : ResultColors.SuccessColor);

            Activity.FindViewById<Button>(Resource.Id.select_button).Enabled = download;

            historyButton = Activity.FindViewById<Button>(Resource.Id.history_button);
            if (historyButton != null) {
                historyButton.Enabled = enabled;
            }

            // While the writer is not running, the error note shows a fixed text in place of the
            // error count that OnSampleAvailable writes.
            if (!enabled) {
                Activity.FindViewById<TextView>(Resource.Id.errorOverviewNote).Text = ResourceText.GetString(845821);
            }

            Activity.FindViewById<Toolbar>(Resource.Id.toolbar).Visibility = download ? ViewStates.Gone : ViewStates.Visible;
        }

        void UpdateProgress() {
            // The list and the progress bar swap visibility; Invisible keeps the list's layout
            // space while loading.
            Activity.FindViewById<ListView>(Resource.Id.log_list_view).Visibility = isLoading ? ViewStates.Invisible : ViewStates.Visible;
            Activity.FindViewById<ProgressBar>(Resource.Id.log_list_progress_bar).Visibility = isLoading ? ViewStates.Visible : ViewStates.Invisible;
        }

        static LogMessage[] FilterNonEmpty(IEnumerable<LogMessage> messages) {
            // Example: messages with 3, 0 and 2 parameters give an array of the two non-empty
            // ones, in their original order.
            return messages.Where(message => message.Parameters.Length > 0).ToArray();
        }

        static LogMessage[] ConvertUnits(LogMessage[] messages) {
            // Each message becomes a new LogMessage with the same header, and each parameter
            // passes through ApplyUnitSettings; the unit settings are read again for every
            // parameter.
            return messages.Select(message => new LogMessage(message.Header, message.Parameters.Select(param => UnitSettingsConverter.ApplyUnitSettings(param, LoggingPreferencesManager.Instance.Settings.Units)).ToArray())).ToArray();
        }
    }
}

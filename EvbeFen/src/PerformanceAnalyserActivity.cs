/*
 * Runs a vehicle performance measurement session on screen and lets the user keep the results. The
 * activity only names its presenter type, and the nested screen does the work: it takes the shared
 * PerfRunner from LoggingPreferencesManager.Instance.Device, starts or cancels MeasureAsync from
 * one button, and redraws the view from each StateChanged event. Results go to a perf file through
 * TuningFiles or become a PNG shared through a chooser intent. Start and finish sounds mark state
 * changes, and UpdateState is the single place that turns the fields into visible controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Core.Content;

using EvbeFen.Tools;

[Activity( Label = "Performance Analyser" )]
class PerformanceAnalyserActivity : PresenterActivity {
    /// <summary>
    /// The base PresenterActivity is handed this type, so AnalyserScreen holds all of the screen's
    /// behaviour.
    /// </summary>
    protected override Type PresenterType => typeof( AnalyserScreen );


    class AnalyserScreen : ActivityHostBase< PerformanceAnalyserActivity > {
        /// <summary>
        /// Fixed resource ids for the layout, menu, two raw sounds and the views looked up below;
        /// they must match the generated resource table.
        /// </summary>
        const int                               LayoutPerformanceAnalyser = 2131296342;
        const int                               MenuPerfAnalyser = 2131361807;
        const int                               RawResultsStart = 2131492864;
        const int                               RawResultsFinish = 2131492865;
        const int                               IdToolbar = 2131165417;
        const int                               IdSend = 2131165383;
        const int                               IdSave = 2131165392;
        const int                               IdStartStop = 2131165185;
        const int                               IdProgress = 2131165407;
        const int                               IdStatus = 2131165401;
        const int                               IdMeasNames = 2131165413;
        const int                               IdResults = 2131165414;
        const int                               IdPreferences = 2131165391;

        PerfRunner                              runner;
        /// <summary>
        /// Measurement keys read from settings; the name and result lists are built in this order,
        /// one entry per key.
        /// </summary>
        PerfMeas[]                              selectedMeasurements;
        /// <summary>
        /// Null before the first run, after a reload or after a failed run, which UpdateState
        /// treats like empty results.
        /// </summary>
        PerfResults                             displayResults;
        /// <summary>
        /// True from a run's start until MeasureAsync returns or throws; it drives button
        /// visibility, the progress views and menu suppression.
        /// </summary>
        bool                                    running;
        /// <summary>
        /// Previous runner state, compared with each new one to decide whether to play the start
        /// sound.
        /// </summary>
        PerfRunner.RunState                     lastState;
        CancellationTokenSource                 taskCancellationTokenSource;
        /// <summary>
        /// Set after a successful send and cleared by each new run, so one set of results can be
        /// sent once.
        /// </summary>
        bool                                    savedOnce;
        MediaPlayer                             startPlayer;
        MediaPlayer                             finishPlayer;

        PerfRunner Runner {
            get {
                return runner;
            }
            set {
                runner = value;
            }
        }

        /// <summary>
        /// Loads everything the view needs before it is built: the selected measurements that
        /// UpdateMeasurements reads, both sound players and the runner subscription.
        /// </summary>
        protected override void OnFirstCreate() {
            base.OnFirstCreate();
            selectedMeasurements = LoggingPreferencesManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements;
            startPlayer = MediaPlayer.Create( Activity, RawResultsStart );
            finishPlayer = MediaPlayer.Create( Activity, RawResultsFinish );
            // The device object is cast straight to PerfRunner, so any other device type throws
            // here.
            Runner = (PerfRunner)LoggingPreferencesManager.Instance.Device;
            Runner.StateChanged += OnRunnerStateChanged;
        }

        protected override void OnCreateWithState( Bundle savedInstanceState ) {
            base.OnCreateWithState( savedInstanceState );

            Activity.SetContentView( LayoutPerformanceAnalyser );
            Activity.SetActionBar( Activity.FindViewById<Toolbar>( IdToolbar ) );

            Activity.FindViewById<Button>( IdSend ).Click += OnSendClick;
            Activity.FindViewById<Button>( IdSave ).Click += OnSaveClick;

            Activity.FindViewById<Button>( IdStartStop ).Click += OnStartStopClick;

            UpdateState();
        }

        protected override void OnStarted() {
            base.OnStarted();
            // Keeps the display on while the screen is visible, since a run can take a while
            // without touches.
            Activity.Window.AddFlags( WindowManagerFlags.KeepScreenOn );
        }

        protected override void OnStopped() {
            Activity.Window.ClearFlags( WindowManagerFlags.KeepScreenOn );
            base.OnStopped();
        }

        protected override void OnFinalDestroy() {
            // Unsubscribing matters because the runner outlives this screen; the players are
            // released and nulled so the sound methods cannot reuse them.
            Runner.StateChanged -= OnRunnerStateChanged;
            startPlayer.Release();
            startPlayer = null;
            finishPlayer.Release();
            finishPlayer = null;
            base.OnFinalDestroy();
        }

        public override bool OnCreateOptionsMenu( IMenu menu ) {
            Activity.MenuInflater.Inflate( MenuPerfAnalyser, menu );
            return base.OnCreateOptionsMenu( menu );
        }

        public override bool OnPrepareOptionsMenu( IMenu menu ) {
            // Returning false stops the menu from showing during a run; UpdateState calls
            // InvalidateOptionsMenu so this is checked again when running changes.
            if ( running ) {
                return false;
            }
            return base.OnPrepareOptionsMenu( menu );
        }

        public override bool OnOptionsItemSelected( IMenuItem item ) {
            int     id = item.ItemId;

            if ( id == IdPreferences ) {
                Activity.StartActivityOnce( typeof( MeasurementsActivity ), 0 );
                return true;
            }

            return base.OnOptionsItemSelected( item );
        }

        protected override void OnActivityResult( int requestCode, Result res, Intent data ) {
            base.OnActivityResult( requestCode, res, data );

            // The request code is ignored; any result other than Ok, such as a back press, keeps
            // the current selection and results.
            if ( res != Result.Ok ) {
                return;
            }

            ReloadMeasurements();
        }

        void OnRunnerStateChanged( object sender, PerfRunner.RunState state ) {
            // A start sound plays only when tracking begins after a measurement or a reached
            // target. For example, Measuring then Tracking plays it, but Idle then Tracking does
            // not.
            if ( state == PerfRunner.RunState.Tracking ) {
                switch ( lastState ) {
                case PerfRunner.RunState.Measuring:
                case PerfRunner.RunState.TargetReached:
                    PlayStartSound();
                    break;
                }
            }

            lastState = state;
            UpdateState();
        }

        /// <summary>
        /// Builds two parallel text blocks, names and formatted values, joined by the same resource
        /// separator so the lines of both views line up.
        /// </summary>
        void UpdateMeasurements() {
            string[]  measNames;
            string[]  results;
            int     total = selectedMeasurements.Length;
            int     i;

            measNames = new string[total];
            for ( i = 0; i < total; i++ ) {
                measNames[i] = PerfRunner.MeasNames[selectedMeasurements[i]];
            }

            Activity.FindViewById<TextView>( IdMeasNames ).Text = string.Join( ResourceText.GetString( 847599 ), measNames );

            results = new string[total];
            for ( i = 0; i < total; i++ ) {
                // FormatResult also receives a null displayResults before any run, so the result
                // column shows whatever it formats for no data.
                results[i] = PerfRunner.FormatResult( selectedMeasurements[i], displayResults );
            }

            Activity.FindViewById<TextView>( IdResults ).Text = string.Join( ResourceText.GetString( 847599 ), results );
        }

        void UpdateState() {
            UpdateMeasurements();

            // Send and Save show only when results exist and no run is active. Non-empty results
            // with running false make both visible, and Send stays disabled once savedOnce is set.
            bool        noResults = displayResults == null || displayResults.IsEmpty;

            Button      send = Activity.FindViewById<Button>( IdSend );
            Button      save = Activity.FindViewById<Button>( IdSave );
            TextView    progress = Activity.FindViewById<TextView>( IdProgress );
            TextView    status = Activity.FindViewById<TextView>( IdStatus );
            Button      startStop = Activity.FindViewById<Button>( IdStartStop );

            send.Visibility = ( noResults || running ) ? ViewStates.Invisible : ViewStates.Visible;
            send.Enabled = !savedOnce;
            save.Visibility = ( noResults || running ) ? ViewStates.Invisible : ViewStates.Visible;

            progress.Visibility = running ? ViewStates.Visible : ViewStates.Invisible;
            status.Visibility = running ? ViewStates.Visible : ViewStates.Invisible;

            // Only Completed shows its status in red; every other state uses black, and Idle
            // clears the text.
            switch ( lastState ) {
            case PerfRunner.RunState.Idle:
                status.Text = "";
                status.SetTextColor( Color.Black );
                break;
            case PerfRunner.RunState.Measuring:
                status.Text = ResourceText.GetString( 847585 );
                status.SetTextColor( Color.Black );
                break;
            case PerfRunner.RunState.TargetReached:
                status.Text = ResourceText.GetString( 847580 );
                status.SetTextColor( Color.Black );
                break;
            case PerfRunner.RunState.Tracking:
                status.Text = ResourceText.GetString( 847574 );
                status.SetTextColor( Color.Black );
                break;
            case PerfRunner.RunState.Completed:
                status.Text = ResourceText.GetString( 847564 );
                status.SetTextColor( Color.Red );
                break;
            }

            startStop.Text = running ? ResourceText.GetString( 847550 ) : ResourceText.GetString( 847558 );
            Activity.InvalidateOptionsMenu();
        }

        /// <summary>
        /// UpdateState runs first, so the controls switch to running mode before the awaited
        /// measurement starts.
        /// </summary>
        async Task StartMeasurementAsync() {
            displayResults = null;
            running = true;
            UpdateState();

            taskCancellationTokenSource = new CancellationTokenSource();
            try {
                // Resetting to Idle means a stale state from an earlier run cannot set off the
                // start sound on the first Tracking event.
                lastState = PerfRunner.RunState.Idle;
                // Log parameters are taken from the current catalog's ECM entry on each run, so
                // preference changes apply to the next run.
                Runner.LogParams = LoggingPreferencesManager.Instance.GetLogParams( LoggingPreferencesManager.Instance.Catalog.Ecm );
                PerfResults     results = await Runner.MeasureAsync( selectedMeasurements, taskCancellationTokenSource.Token );

                displayResults = results;
                savedOnce = false;
                // A cancelled run still shows whatever results MeasureAsync returned, but without
                // the finish sound.
                if ( !taskCancellationTokenSource.IsCancellationRequested ) {
                    PlayFinishSound();
                }
            }
            catch ( Exception e ) {
                // On failure displayResults stays null from the reset above, and running is still
                // cleared below, so the screen returns to idle.
                Activity.ShowErrorMessage( e.Message );
            }
            running = false;

            UpdateState();
        }

        void OnSendClick( object o, EventArgs e ) {
            try {
                LoggingPreferencesManager     prefs = LoggingPreferencesManager.Instance;
                // Metadata is built from the current preferences when the user taps Send, not when
                // the run ended.
                Dictionary<string, string>    fields = TuningFiles.BuildMetadata( prefs.Catalog, prefs.Records, prefs.SelectedName, prefs.CalibrationIds, prefs.IsDemoVehicle );

                TuningFiles.SavePerfFile( LoggingPreferencesManager.Instance.VehicleShortName, fields, displayResults );
                // Set only after SavePerfFile returns; if it throws, the error is shown and Send
                // stays enabled.
                savedOnce = true;
                UpdateState();
                Activity.ShowSuccessMessage( ResourceText.GetString( 847540 ) );
            }
            catch ( Exception ex ) {
                Activity.ShowErrorMessage( ex.Message );
            }
        }

        void OnSaveClick( object o, EventArgs e ) {
            String        format;
            byte[]        bytes;
            String        file;
            String        path;
            Android.Net.Uri     fileUri;
            Intent        intent;

            // The results are turned into name/value pairs and drawn as a PNG, with the catalog's
            // profile title passed as the format.
            NameValueCollection   data = PerfRunner.ToNameValues( displayResults );

            format = LoggingPreferencesManager.Instance.Catalog.ProfileTitle;

            var renderer = new ImageRenderer();
            bytes = renderer.RenderPng( data, format );

            // The name is a resource prefix, the current time in a resource format, and a resource
            // suffix, so each save writes a new cache file.
            file = ResourceText.GetString( 847416 ) + DateTime.Now.ToString( ResourceText.GetString( 847393 ) ) + ResourceText.GetString( 847381 );
            path = System.IO.Path.Combine( Dispatcher.CacheDirectory, file );

            File.WriteAllBytes( path, bytes );

            // The cache file is exposed through a FileProvider content URI under a
            // resource-defined authority, so the receiving app can read it.
            fileUri = FileProvider.GetUriForFile( Activity, ResourceText.GetString( 847440 ), new Java.IO.File( path ) );

            Intent        send = new Intent( ResourceText.GetString( 847527 ) );
            send.SetType( ResourceText.GetString( 847488 ) );
            send.PutExtra( ResourceText.GetString( 847482 ), fileUri );
            intent = Intent.CreateChooser( send, ResourceText.GetString( 847462 ) );

            Activity.StartActivityOnce( intent );
        }

        void ReloadMeasurements() {
            selectedMeasurements = LoggingPreferencesManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements;
            // A new selection makes old results out of step with the name list, so they are
            // dropped.
            displayResults = null;
            UpdateState();
        }

        void OnStartStopClick( object o, EventArgs e ) {
            if ( !running ) {
                // The task is not awaited; StartMeasurementAsync handles its own errors and
                // updates the UI when it ends.
                TaskExtensions.Forget( StartMeasurementAsync() );
            }
            else {
                CancelTask();
            }
        }

        void CancelTask() {
            // Only reached while running is true, and StartMeasurementAsync sets running before it
            // creates this source.
            taskCancellationTokenSource.Cancel();
        }

        void PlayStartSound() {
            startPlayer.Start();
        }

        void PlayFinishSound() {
            finishPlayer.Start();
        }
    }
}

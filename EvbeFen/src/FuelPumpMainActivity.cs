/*
 * Runs the fuel pump main screen through a presenter nested in its activity: the activity only
 * names FuelPumpMainView as its presenter type, and the view does the work. On create, the view
 * binds six buttons and takes the shared device from LoggingPreferencesManager as a
 * StatusReporter. It then draws the device's current status and subscribes to its status and error
 * events, and OnDestroyed removes those subscriptions. Clicks go through SelectDataSource or
 * SelectPollMode, which mark the chosen button and pass the value to the reporter, while
 * ShowStatus redraws both button groups from a snapshot. With no device, the content is hidden and
 * a status view is shown instead.
 */
using Android.Widget;
using System;
using Android.App;
using Android.OS;

[Activity(Label = "Fuel pump tool")]
class FuelPumpMainActivity : PresenterActivity
{
    /// <summary>
    /// Names the nested view as this activity's presenter; the activity class holds no other logic.
    /// </summary>
    protected override Type PresenterType
    {
        get { return typeof(FuelPumpMainView); }
    }

    class FuelPumpMainView : ActivityHostBase<FuelPumpMainActivity>
    {
        Button unknownSourceButton;
        Button liveSourceButton;
        Button loggedSourceButton;
        Button simulatedSourceButton;
        Button singlePollButton;
        Button continuousPollButton;

        StatusReporter statusReporter;

        StatusReporter Reporter
        {
            get { return statusReporter; }
            set { statusReporter = value; }
        }

        protected override void OnCreateWithState(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            // The layout has to be set before the FindViewById calls below, because without a
            // content view those lookups return null.
            Activity.SetContentView(Resource.Layout.fuel_pump_main);
            singlePollButton = Activity.FindViewById<Button>(Resource.Id.ButtonPollSingle);
            continuousPollButton = Activity.FindViewById<Button>(Resource.Id.ButtonPollContinuous);
            unknownSourceButton = Activity.FindViewById<Button>(Resource.Id.ButtonSourceUnknown);
            liveSourceButton = Activity.FindViewById<Button>(Resource.Id.ButtonSourceLive);
            loggedSourceButton = Activity.FindViewById<Button>(Resource.Id.ButtonSourceLogged);
            simulatedSourceButton = Activity.FindViewById<Button>(Resource.Id.ButtonSourceSimulated);

            // Each button has its own handler, and all six lead into SelectDataSource or
            // SelectPollMode, so marking a button and updating the reporter always happen
            // together.
            singlePollButton.Click += OnSinglePollClick;
            continuousPollButton.Click += OnContinuousPollClick;
            unknownSourceButton.Click += OnUnknownSourceClick;
            liveSourceButton.Click += OnLiveSourceClick;
            loggedSourceButton.Click += OnLoggedSourceClick;
            simulatedSourceButton.Click += OnSimulatedSourceClick;

            Activity.SetActionBar(Activity.FindViewById<global::Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));

            // A cast is used here rather than as: a null device passes through and takes the else
            // branch, but a non-null device of another type throws InvalidCastException at this
            // line.
            Reporter = (StatusReporter)LoggingPreferencesManager.Instance.Device;

            if (Reporter != null)
            {
                // The current snapshot is drawn before subscribing, so the screen starts from the
                // reporter's present state and later changes arrive through OnStatusChanged.
                ShowStatus(Reporter.GetStatus());

                Reporter.StatusChanged += OnStatusChanged;
                Reporter.ErrorRaised += OnErrorRaised;
            }
            else
            {
                // Without a reporter, the fuel pump controls are hidden and the ModuleValuesStatus
                // view is shown in their place.
                Activity.FindViewById(Resource.Id.FuelPumpContent).Visibility = global::Android.Views.ViewStates.Gone;
                Activity.FindViewById(Resource.Id.ModuleValuesStatus).Visibility = global::Android.Views.ViewStates.Visible;
            }
        }

        protected override void OnDestroyed()
        {
            // Every create subscribes again, so every destroy unsubscribes.
            if (Reporter != null)
            {
                Reporter.StatusChanged -= OnStatusChanged;
                Reporter.ErrorRaised -= OnErrorRaised;
            }
            base.OnDestroyed();
        }

        void OnUnknownSourceClick(object sender, EventArgs e)
        {
            SelectDataSource(DataSource.Unknown);
        }

        void OnLiveSourceClick(object sender, EventArgs e)
        {
            SelectDataSource(DataSource.Live);
        }

        void OnLoggedSourceClick(object sender, EventArgs e)
        {
            SelectDataSource(DataSource.Logged);
        }

        void OnSimulatedSourceClick(object sender, EventArgs e)
        {
            SelectDataSource(DataSource.Simulated);
        }

        void OnSinglePollClick(object sender, EventArgs e)
        {
            SelectPollMode(PollMode.Single);
        }

        void OnContinuousPollClick(object sender, EventArgs e)
        {
            SelectPollMode(PollMode.Continuous);
        }

        void OnStatusChanged(object sender, StatusSnapshot status)
        {
            ShowStatus(status);
        }

        void OnErrorRaised(object sender, string message)
        {
            Activity.ShowErrorMessage(message);
        }

        /// <summary>
        /// The button is marked first so the screen shows the choice at once, and the reporter then
        /// receives the value as its primary state.
        /// </summary>
        void SelectDataSource(DataSource dataSource)
        {
            UpdateDataSourceButtons(dataSource);
            Reporter.SetPrimaryState(dataSource);
        }

        /// <summary>
        /// Follows the same pattern as SelectDataSource, with the poll mode passed as the
        /// reporter's secondary state.
        /// </summary>
        void SelectPollMode(PollMode pollMode)
        {
            UpdatePollModeButtons(pollMode);
            Reporter.SetSecondaryState(pollMode);
        }

        /// <summary>
        /// Redraws both groups from one snapshot, whether it comes from the initial GetStatus call
        /// or from a StatusChanged event.
        /// </summary>
        void ShowStatus(StatusSnapshot status)
        {
            UpdateDataSourceButtons(status.PrimaryState);
            UpdatePollModeButtons(status.SecondaryState);
        }

        /// <summary>
        /// A known source selects exactly one of the four buttons, so Logged, for example, leaves
        /// only loggedSourceButton selected. A null value matches none of them, so all four show as
        /// unselected.
        /// </summary>
        void UpdateDataSourceButtons(DataSource? dataSource)
        {
            unknownSourceButton.Selected = dataSource == DataSource.Unknown;
            liveSourceButton.Selected = dataSource == DataSource.Live;
            loggedSourceButton.Selected = dataSource == DataSource.Logged;
            simulatedSourceButton.Selected = dataSource == DataSource.Simulated;
        }

        void UpdatePollModeButtons(PollMode? pollMode)
        {
            singlePollButton.Selected = pollMode == PollMode.Single;
            continuousPollButton.Selected = pollMode == PollMode.Continuous;
        }
    }
}

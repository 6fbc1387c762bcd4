/*
 * Runs the fuel pump settings screen through a presenter nested in its activity, following the
 * main screen's pattern with a single value. On create, the view binds two buttons, takes the
 * shared device as a ValueMonitor, and shows its current poll mode. It then subscribes to the
 * monitor's value and error events, which OnDestroyed removes. A click marks the chosen button and
 * passes the mode to the monitor through SetValue, and ValueChanged redraws the buttons. With no
 * device, the content is hidden and a status view is shown.
 */
using Android.Widget;
using System;
using Android.App;
using Android.OS;

[Activity(Label = "Fuel pump tool")]
class FuelPumpSettingsActivity : PresenterActivity
{
    protected override Type PresenterType
    {
        get { return typeof(FuelPumpSettingsView); }
    }

    class FuelPumpSettingsView : ActivityHostBase<FuelPumpSettingsActivity>
    {
        Button singlePollButton;
        Button continuousPollButton;

        ValueMonitor valueMonitor;

        ValueMonitor Monitor
        {
            get { return valueMonitor; }
            set { valueMonitor = value; }
        }

        protected override void OnCreateWithState(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.fuel_pump_settings);
            // The two poll fields are bound to the ButtonDisableTraction and ButtonEnableTraction
            // ids, and the handlers below treat them as the Single and Continuous poll buttons.
            singlePollButton = Activity.FindViewById<Button>(Resource.Id.ButtonDisableTraction);
            continuousPollButton = Activity.FindViewById<Button>(Resource.Id.ButtonEnableTraction);

            singlePollButton.Click += OnSinglePollClick;
            continuousPollButton.Click += OnContinuousPollClick;

            Activity.SetActionBar(Activity.FindViewById<global::Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));

            // As on the main screen, a null device goes to the else branch, while a device that is
            // not a ValueMonitor makes this cast throw.
            Monitor = (ValueMonitor)LoggingPreferencesManager.Instance.Device;

            if (Monitor != null)
            {
                // The current value is shown before subscribing, so updates after this point
                // arrive only through OnValueChanged.
                ShowPollMode(Monitor.GetValue());

                Monitor.ValueChanged += OnValueChanged;
                Monitor.ErrorRaised += OnErrorRaised;
            }
            else
            {
                Activity.FindViewById(Resource.Id.FuelPumpContent).Visibility = global::Android.Views.ViewStates.Gone;
                Activity.FindViewById(Resource.Id.ModuleValuesStatus).Visibility = global::Android.Views.ViewStates.Visible;
            }
        }

        protected override void OnDestroyed()
        {
            // Every create subscribes again, so every destroy unsubscribes.
            if (Monitor != null)
            {
                Monitor.ValueChanged -= OnValueChanged;
                Monitor.ErrorRaised -= OnErrorRaised;
            }
            base.OnDestroyed();
        }

        void OnSinglePollClick(object sender, EventArgs e)
        {
            SelectPollMode(PollMode.Single);
        }

        void OnContinuousPollClick(object sender, EventArgs e)
        {
            SelectPollMode(PollMode.Continuous);
        }

        void OnValueChanged(object sender, PollMode pollMode)
        {
            ShowPollMode(pollMode);
        }

        void OnErrorRaised(object sender, string message)
        {
            Activity.ShowErrorMessage(message);
        }

        /// <summary>
        /// The button is marked before SetValue runs, so the screen reflects the click even before
        /// any ValueChanged event comes back.
        /// </summary>
        void SelectPollMode(PollMode pollMode)
        {
            UpdatePollModeButtons(pollMode);
            Monitor.SetValue(pollMode);
        }

        /// <summary>
        /// This takes a non-null PollMode, so exactly one of the two buttons ends up selected;
        /// UpdatePollModeButtons also accepts null, which selects neither.
        /// </summary>
        void ShowPollMode(PollMode pollMode)
        {
            UpdatePollModeButtons(pollMode);
        }

        void UpdatePollModeButtons(PollMode? pollMode)
        {
            singlePollButton.Selected = pollMode == PollMode.Single;
            continuousPollButton.Selected = pollMode == PollMode.Continuous;
        }
    }
}

/*
 * Shows four counters read from the logging device and drives a workout on it: the user can start
 * a round or reset it with a confirmation. Every device action follows the same pattern: show
 * progress, await reader calls, then re-read the counters through FetchCountersAsync, which
 * refreshes the labels, caches the block and enables both buttons. The cached counters and
 * countersLoaded flag let a non-fresh start redraw the screen without reading the device again.
 * EndWorkout uses the cached counters to choose between asking for success or failure and
 * finishing directly as a failure.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Threading.Tasks;

[Activity(Label = "Clutch learning")]
class ClutchLearningActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(MainScreen);

    class MainScreen : ActivityHostBase<ClutchLearningActivity>
    {
        CounterBlock counters;
        bool countersLoaded;

        Button startButton;
        Button resetButton;
        TextView clutchCountText;
        TextView soCloseCountText;
        TextView successCountText;
        TextView totalCountText;

        TcmDataReader reader;

        protected override void OnCreateWithState(Bundle bundle)
        {
            base.OnCreateWithState(bundle);

            Activity.SetContentView(Resource.Layout.mainactivity2);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));
            startButton = Activity.FindViewById<Button>(Resource.Id.ButtonStart);
            resetButton = Activity.FindViewById<Button>(Resource.Id.ButtonReset);
            clutchCountText = Activity.FindViewById<TextView>(Resource.Id.LabelClutchCount);
            soCloseCountText = Activity.FindViewById<TextView>(Resource.Id.LabelSoCloseCount);
            successCountText = Activity.FindViewById<TextView>(Resource.Id.LabelSuccessCount);
            totalCountText = Activity.FindViewById<TextView>(Resource.Id.LabelTotalCount);
            // Both buttons stay disabled until a counter read succeeds, so EndWorkout never runs
            // before counters holds a block read from the device.
            startButton.Enabled = false;
            resetButton.Enabled = false;
            startButton.Click += OnStartClick;
            resetButton.Click += OnResetClick;
            // The cast throws if the configured device is not a TcmDataReader.
            reader = (TcmDataReader)LoggingPreferencesManager.Instance.Device;

            // A fresh start always reads from the device; otherwise only the cached block is
            // redrawn, and if no read ever succeeded the buttons stay disabled and no new read
            // begins.
            if (Activity.IsFreshStart)
            {
                TaskExtensions.Forget(LoadCountersAsync());
                return;
            }
            if (countersLoaded)
            {
                UpdateCounters(counters);
                startButton.Enabled = true;
                resetButton.Enabled = true;
            }
        }

        void UpdateCounters(CounterBlock block)
        {
            // "n0" formats with group separators and no decimals, so 12345 becomes "12,345" in an
            // English culture.
            string a = "n0";
            totalCountText.Text = block.Counter4.ToString(a);
            successCountText.Text = block.Counter3.ToString(a);
            soCloseCountText.Text = block.Counter2.ToString(a);
            clutchCountText.Text = block.Counter1.ToString(a);
        }

        /// <summary>
        /// State is updated only after the read returns, so an exception leaves the previous
        /// counters, flag and button states untouched for the caller's catch.
        /// </summary>
        async Task FetchCountersAsync()
        {
            CounterBlock result = await reader.ReadVersionAsync();
            UpdateCounters(result);
            counters = result;
            countersLoaded = true;
            startButton.Enabled = true;
            resetButton.Enabled = true;
        }

        async Task LoadCountersAsync()
        {
            try
            {
                Activity.ShowProgress(null, -1);
                await FetchCountersAsync();
                Activity.HideProgress();
            }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Fire-and-forget is used here because StartAsync catches its own exceptions and reports
        /// them as an error message.
        /// </summary>
        void OnStartClick(object sender, EventArgs e) => TaskExtensions.Forget(StartAsync());

        void OnResetClick(object sender, EventArgs e)
        {
            // Only "Yes" continues, to EndWorkout; "No" just closes the dialog.
            new AlertDialog.Builder(Activity).SetTitle("Reset").SetMessage("Are you sure you want to reset this workout?").SetPositiveButton("Yes", OnResetConfirmed).SetNegativeButton("No", (s, args) =>
            {
            }).Show();
        }

        async Task StartAsync()
        {
            try
            {
                Activity.ShowProgress(null, -1);
                await reader.ProgramAsync();
                await FetchCountersAsync();
                Activity.HideProgress();
            }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }
        }

        void EndWorkout()
        {
            // If any counter is non-zero, the user picks the outcome; if all four are zero, for
            // example 0, 0, 0, 0, no dialog appears and the workout finishes as a failure, which
            // erases without programming.
            if (counters.Counter1 != 0 || counters.Counter2 != 0 || counters.Counter3 != 0 || counters.Counter4 != 0)
            {
                new AlertDialog.Builder(Activity).SetTitle("End this workout").SetMessage("Do you want to mark this round a success or a failure?").SetPositiveButton("Success", OnSuccessClick).SetNegativeButton("Failure", OnFailureClick).SetNeutralButton("Cancel", (s, args) =>
                {
                }).Show();
                return;
            }
            TaskExtensions.Forget(FinishWorkoutAsync(false));
        }

        async Task FinishWorkoutAsync(bool markSuccess)
        {
            // Keeps the screen on during the device calls; the catch does not rethrow, so the flag
            // is cleared after both success and failure.
            Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            try
            {
                Activity.ShowProgress("Updating...", -1);
                // A success programs the device before erasing; a failure only erases, and both
                // then re-read the counters.
                if (markSuccess)
                {
                    await reader.ProgramAsync();
                }
                await reader.EraseAsync();
                await FetchCountersAsync();
                Activity.ShowSuccessMessage("Workout Complete");
            }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }
            Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }

        void OnResetConfirmed(object sender, DialogClickEventArgs e) => EndWorkout();
        void OnSuccessClick(object sender, DialogClickEventArgs e) => TaskExtensions.Forget(FinishWorkoutAsync(true));
        void OnFailureClick(object sender, DialogClickEventArgs e) => TaskExtensions.Forget(FinishWorkoutAsync(false));
    }
}

/*
 * Hosts a TPMS tool screen: a home fragment whose scan button opens a tool panel, and a toggle
 * that starts or stops a background polling loop on the device reader. MainNavigator holds one
 * state field that the UI callbacks and the async loop both read and write. RunAsync advances that
 * state and pushes each polled step into the panel through ApplyState and ApplyStep. Both look up
 * the panel by its tag unless they are handed it directly.
 */
using Android.App;
using Android.OS;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using System;
using AndroidX.Fragment.App;
using DrareTo.Droid;

[Activity(Label = "TPMS Tool")]
internal class TpmsToolActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(MainNavigator);

    /// <summary>
    /// Called from the home fragment's scan button. It swaps in the tool panel but does not start
    /// polling.
    /// </summary>
    public void StartMonitoring()
    {
        ((MainNavigator)Presenter).ReplaceWithStatus();
    }

    /// <summary>
    /// Acts as a toggle through HandleStateChange: from Idle or Paused it starts polling, from
    /// Running it asks the loop to stop, and during Starting or Stopping it does nothing.
    /// </summary>
    public void StopMonitoring()
    {
        ((MainNavigator)Presenter).HandleStateChange();
    }

    private class MainNavigator : ActivityHostBase<TpmsToolActivity>
    {
        /// <summary>
        /// Starting and Stopping are transitional: the panel button is disabled while in either
        /// one.
        /// </summary>
        private enum NavState
        {
            Idle,
            Starting,
            Running,
            Stopping,
            Paused,
        }

        /// <summary>
        /// Starts as Idle by default. RunAsync reads it between polls, so a change made by
        /// HandleStateChange takes effect on the loop's next pass.
        /// </summary>
        private NavState state;

        private TpmsReader sensor;

        public TpmsReader Sensor
        {
            get
            {
                return sensor;
            }
            set
            {
                sensor = value;
            }
        }

        protected override void OnFirstCreate()
        {
            base.OnFirstCreate();
            // Throws InvalidCastException if the configured device is not a TpmsReader.
            Sensor = (TpmsReader)LoggingPreferencesManager.Instance.Device;
        }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);
            ((Android.App.Activity)Activity).SetContentView(Resource.Layout.home);
            ((Android.App.Activity)Activity).SetActionBar(((Android.App.Activity)Activity).FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar));
            // After a restore, the fragment manager brings back the existing fragment, so adding
            // another here would stack a duplicate in the container.
            if (!Activity.IsFreshStart)
            {
                return;
            }
            HomeFragment fragment = new HomeFragment();
            Activity.SupportFragmentManager.BeginTransaction().Add(Resource.Id.container, fragment, ResourceText.GetString(859260)).Commit();
        }

        public override bool HandleBackPressed()
        {
            // Back is consumed while Starting, Running or Stopping, so the user cannot leave
            // mid-read. Otherwise it pops a back-stack entry if there is one, or returns false to
            // let the default handling run.
            if (state == NavState.Idle || state == NavState.Paused)
            {
                if (Activity.SupportFragmentManager.BackStackEntryCount > 0)
                {
                    Activity.SupportFragmentManager.PopBackStack();
                    return true;
                }
                return false;
            }
            return true;
        }

        public void ReplaceWithStatus()
        {
            ToolPanelFragment scanFragment = new ToolPanelFragment();
            Activity.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container, scanFragment, ResourceText.GetString(859250)).Commit();
            // The new fragment is passed in directly because Commit only schedules the
            // transaction, so a lookup by tag might not find it yet.
            ApplyState(state, scanFragment);
            ApplyStep(StepKind.Init, scanFragment);
        }

        public void HandleStateChange()
        {
            switch (state)
            {
                case NavState.Idle:
                case NavState.Paused:
                    {
                        // Moving to Starting first disables the button, which keeps a second tap
                        // from launching another RunAsync loop.
                        state = NavState.Starting;
                        ApplyState(state);
                        // The task is not awaited; RunAsync catches its own exceptions and ends in
                        // Paused.
                        TaskExtensions.Forget(RunAsync());
                        break;
                    }
                case NavState.Running:
                    state = NavState.Stopping;
                    ApplyState(state);
                    break;
            }
        }

        private async Task RunAsync()
        {
            ((Android.App.Activity)Activity).Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            try
            {
                // The initial read must finish before the state becomes Running. If it throws,
                // control jumps straight to the catch and the loop never runs.
                await Sensor.ReadTpmsAsync();
                state = NavState.Running;
                ApplyState(state);
                while (true)
                {
                    // Polls roughly every 500 ms plus the time each status read takes.
                    await Task.Delay(500);
                    StepKind obj = await Sensor.ReadStatusAsync();
                    ApplyStep(obj);
                    // A Failed step ends the loop in Paused. The status text written by ApplyStep
                    // is then overwritten by this message.
                    if (obj == StepKind.Failed)
                    {
                        ShowMessage(ResourceText.GetString(859485));
                        state = NavState.Paused;
                        ApplyState(state);
                        break;
                    }
                    // A stop request is only noticed after the current poll completes. The loop
                    // then reports, pauses and resets the panel view to step 0.
                    if (state != NavState.Stopping)
                    {
                        continue;
                    }
                    ShowMessage(ResourceText.GetString(859479));
                    state = NavState.Paused;
                    ApplyState(state);
                    ApplyStep(StepKind.Init);
                    break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the reader ends monitoring in Paused with the exception text
                // shown. Init is applied after Paused is set, so only the view resets and the
                // message stays.
                ShowMessage(ex.Message);
                state = NavState.Paused;
                ApplyState(state);
                ApplyStep(StepKind.Init);
            }
            ((Android.App.Activity)Activity).Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }

        private void ShowMessage(string message)
        {
            // Assumes the tool panel is attached under its tag; otherwise the cast yields null and
            // SetStatusText throws.
            var scanFragment = (ToolPanelFragment)Activity.SupportFragmentManager.FindFragmentByTag(ResourceText.GetString(859250));
            scanFragment.SetStatusText(message);
        }

        private void ApplyState(NavState newState, ToolPanelFragment fragment = null)
        {
            var scanFragment = fragment ?? (ToolPanelFragment)Activity.SupportFragmentManager.FindFragmentByTag(ResourceText.GetString(859250));
            switch (newState)
            {
                case NavState.Idle:
                    {
                        scanFragment.SetStatusText(ResourceText.GetString(859246));
                        scanFragment.UpdateButton(ResourceText.GetString(859236), true);
                        break;
                    }
                case NavState.Starting:
                    scanFragment.SetStatusText(ResourceText.GetString(859226));
                    scanFragment.UpdateButton(ResourceText.GetString(859236), false);
                    break;
                // Paused leaves the status text untouched, so the last message stays visible while
                // the button is re-enabled.
                case NavState.Paused:
                    scanFragment.UpdateButton(ResourceText.GetString(859236), true);
                    break;
                case NavState.Running:
                    scanFragment.UpdateButton(ResourceText.GetString(859205), true);
                    break;
                case NavState.Stopping:
                    {
                        scanFragment.SetStatusText(ResourceText.GetString(859192));
                        scanFragment.UpdateButton(ResourceText.GetString(859205), false);
                        break;
                    }
            }
        }

        private void ApplyStep(StepKind step, ToolPanelFragment fragment = null)
        {
            // Maps Prepare, Run, Commit and Verify to view states 1 to 4. Init, Failed and any
            // other value map to 0.
            var scanFragment = fragment ?? (ToolPanelFragment)Activity.SupportFragmentManager.FindFragmentByTag(ResourceText.GetString(859250));
            switch (step)
            {
                case StepKind.Prepare:
                    scanFragment.ApplyViewState(1);
                    break;
                case StepKind.Run:
                    scanFragment.ApplyViewState(2);
                    break;
                case StepKind.Commit:
                    scanFragment.ApplyViewState(3);
                    break;
                case StepKind.Verify:
                    scanFragment.ApplyViewState(4);
                    break;
                default:
                    scanFragment.ApplyViewState(0);
                    break;
            }
            // Status text is only updated per step while Running, so resets applied after pausing
            // change the view alone.
            if (state != NavState.Running)
            {
                return;
            }
            switch (step)
            {
                case StepKind.Prepare:
                    scanFragment.SetStatusText(ResourceText.GetString(859181));
                    break;
                case StepKind.Run:
                    scanFragment.SetStatusText(ResourceText.GetString(859139));
                    break;
                case StepKind.Commit:
                    scanFragment.SetStatusText(ResourceText.GetString(859608));
                    break;
                case StepKind.Verify:
                    scanFragment.SetStatusText(ResourceText.GetString(859583));
                    break;
                case StepKind.Failed:
                    scanFragment.SetStatusText(ResourceText.GetString(859541));
                    break;
                default:
                    scanFragment.SetStatusText(ResourceText.GetString(859517));
                    break;
            }
        }
    }
}

internal class HomeFragment : AndroidX.Fragment.App.Fragment
{
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        View view = inflater.Inflate(Resource.Layout.fragment_home, container, false);
        ((View)view.FindViewById<Button>(Resource.Id.btn_scan)).Click += OnScanClick;
        return view;
    }

    /// <summary>
    /// Relies on the host activity being a TpmsToolActivity; the cast throws otherwise.
    /// </summary>
    private void OnScanClick(object sender, EventArgs e)
    {
        ((TpmsToolActivity)base.Activity).StartMonitoring();
    }
}

/*
 * Drives the dashboard screen: binds its views, sets the logo, headline and overlay visibility,
 * and routes button taps to the ECU, diagnostics, store map and settings screens. The ECU path
 * either opens the main view at once for a demo vehicle or runs device selection, whose result
 * opens the main view or a failure alert. Session and interface connections are closed on teardown
 * and each time the screen appears. A session state event pops back to the root screen. A
 * one-second delayed task flips the logging indicator while logging is shown.
 */
using System;
using System.Diagnostics;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class DashboardViewController : BluetoothDeviceActivity
{
    /// <summary>
    /// Set by StartTimer and cleared only by StopTimer; while it is non-null, StartTimer does not
    /// schedule another task.
    /// </summary>
    private DelayedTask timer;

    /// <summary>
    /// Allocated once for the class when it is first used, and passed with the notification
    /// permission request.
    /// </summary>
    private static readonly int REQUEST_CODE_ASK_PERMISSIONS = ViewController.AllocateRequestCode();


    protected override int LayoutId => Resource.Layout.dashboard_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;
    protected override int OptionsMenuId => Resource.Menu.dashboard_options;


    [Bind(Resource.Id.content_view)]
    private View statusMessageView { get; set; }

    [Bind(Resource.Id.logo_image)]
    private ImageView teamLogo { get; set; }

    [Bind(Resource.Id.demo_vehicle_text)]
    private TextView demoVehicleText { get; set; }

    [Bind(Resource.Id.ecu_button)]
    private Button ecuButton { get; set; }

    [Bind(Resource.Id.diagnostics_button)]
    private Button diagnosticsButton { get; set; }

    [Bind(Resource.Id.store_map_button)]
    private Button storeMapButton { get; set; }


    [Bind(Resource.Id.headline_text)]
    private TextView headLineText { get; set; }


    [Bind(Resource.Id.logging_status)]
    private View loggingStatusView { get; set; }

    [Bind(Resource.Id.logging_indicator)]
    private View loggingIndicatorView { get; set; }


    public override void Init()
    {
        base.Init();

        // Unsubscribed again in DeInit, so the handler is not left attached after teardown.
        SettingsManager.Instance.StateChanged += OnSessionStateChanged;
    }

    public override void DeInit()
    {
        SettingsManager.Instance.StateChanged -= OnSessionStateChanged;

        CloseConnections();

        base.DeInit();
    }



    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(statusMessageView, ViewFlags.Overlap | ViewFlags.Mirror | ViewFlags.Selectable);

        if (teamLogo != null)
        {
            teamLogo.SetImageResource(GetTeamLogoResource());
        }

        // Later in this method CheckPlayServices can set this button to Gone, which overrides this
        // choice when Play Services is not available.
        storeMapButton.Visibility = (SettingsManager.Instance.Tuner == ThemeKind.Default) ?
            ViewStates.Visible : ViewStates.Invisible;

        ecuButton.Click += EcuButtonOnClick;
        diagnosticsButton.Click += DiagnosticsButtonOnClick;
        storeMapButton.Click += StoreMapButtonOnClick;

        CheckPlayServices();
        UpdateOverlays();
        UpdateHeadline();

        demoVehicleText.Visibility = SettingsManager.Instance.HasDemoVehicle ? ViewStates.Visible : ViewStates.Invisible;
    }


    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        // Runs on every appearance, so returning here from another screen releases any open
        // session and interface.
        this.CloseConnections();

        // The permission request is skipped when IsMovingToParentViewController is true.
        if (!IsMovingToParentViewController)
        {
            this.RequestNotificationPermission();
        }

    }

    public override void ViewWillDisappear(bool animated)
    {
        // Cancels the indicator task before the screen goes away, so it does not fire later.
        StopTimer();
        base.ViewWillDisappear(animated);
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        if (item.ItemId == Resource.Id.action_settings)
        {
            this.NavigationController.PushViewController(new SettingsScreen(), true);
            return true;
        }

        return base.OptionsItemSelected(item);
    }

    void CloseConnections()
    {
        // Each step is guarded, so calling this with nothing open does nothing.
        if (SettingsManager.Instance.HasSession)
        {
            SettingsManager.Instance.ReleaseSession();
        }

        if (SettingsManager.Instance.HasInterface)
        {
            SettingsManager.Instance.Disconnect();
        }
    }

    private void EcuButtonOnClick(object sender, EventArgs e)
    {
        // Tap does nothing while HasCallback is true.
        if (HasCallback)
        {
            return;
        }

        // A demo vehicle skips device selection and opens the main view with a fixed account id
        // from the string table.
        if (SettingsManager.Instance.HasDemoVehicle)
        {
            GoToMainView(StringTable.GetString(68759));
            return;
        }

        // OnDeviceSelected gets the chosen account id, or null when none was found.
        BeginDeviceSelection(OnDeviceSelected);
    }

    void DiagnosticsButtonOnClick(object sender, EventArgs e)
    {
        var v = new DiagnosticsListScreen();
        this.NavigationController.PushViewController(v, true);
    }

    void StoreMapButtonOnClick(object sender, EventArgs e)
    {
        this.NavigationController.PushViewController(new StoreMapActivity(), true);
    }

    void DoScanFailedAlert()
    {
        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this.Activity);

        // The positive button opens the About page; the empty negative handler only lets the
        // dialog close.
        var alert = builder
            .SetMessage(StringTable.GetString(94986))
            .SetPositiveButton(StringTable.GetString(94900), this.OnShowAbout)
            .SetNegativeButton(StringTable.GetString(94882), (object sender2args, DialogClickEventArgs e) =>
            {
            })
            .Create();

        alert.Show();
    }

    void GoToMainView(string accountId)
    {
        var view = new MainViewController() { AccountId = accountId };
        this.NavigationController.PushViewController(view, true);
    }

    void OnShowAbout(object sender2args, DialogClickEventArgs e)
    {
        this.NavigationController.PushViewController(new AboutPage(), true);
    }

    private void CheckPlayServices()
    {
        if (GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this.Activity) != ConnectionResult.Success)
        {
            storeMapButton.Visibility = ViewStates.Gone;
        }
    }

    private void UpdateOverlays()
    {
        // The logging overlay is shown only when logging is on and no demo vehicle is set, e.g.
        // IsLogging true with HasDemoVehicle true hides it and stops the timer.
        bool logging = SettingsManager.Instance.IsLogging && !SettingsManager.Instance.HasDemoVehicle;
        loggingStatusView.Visibility = logging ? ViewStates.Visible : ViewStates.Gone;

        if (logging)
        {
            StartTimer();
        }
        else
        {
            StopTimer();
        }

        // Runs whether or not logging is shown.
        ExitWatcher.StartExitWatch();
    }

    void StartTimer()
    {
        if (timer != null)
        {
            return;
        }

        // Calls ToggleProgressView after one second; the field keeps the task so it can be
        // cancelled.
        timer = DelayedTask.CreateOnce(TimeSpan.FromSeconds(1), ToggleProgressView);
    }

    void StopTimer()
    {
        if (timer == null)
        {
            return;
        }

        timer.Cancel();
        // Clearing the field lets a later StartTimer schedule a new task.
        timer = null;
    }

    protected void ToggleProgressView(DelayedTask task)
    {
        // Each call flips Visible to Invisible or back, leaving the view's space in place.
        loggingIndicatorView.Visibility = loggingIndicatorView.Visibility == ViewStates.Visible ? ViewStates.Invisible : ViewStates.Visible;
    }

    void UpdateHeadline()
    {
        // The headline is shown, prefixed with a fixed string, only when StringResources.Text
        // differs from another fixed string; otherwise it is hidden.
        if (StringResources.Text != StringTable.GetString(96083))
        {
            headLineText.Visibility = ViewStates.Visible;
            headLineText.Text = StringTable.GetString(96072) + StringResources.Text;
            return;
        }

        headLineText.Visibility = ViewStates.Gone;
    }

    private void OnSessionStateChanged(object sender, EventArgs e)
    {
        // Pops only when the main view is active and no passcode is needed.
        if (MainViewController.IsActive && !PasscodeFlow.RequiresPasscode)
        {
            Trace.TraceInformation(StringTable.GetString(95946));
            NavigationController.PopToRootViewController(true);
        }
    }

    private int GetTeamLogoResource()
    {
        // Throws InvalidCastException if Application is not an ApplicationHost.
        ThemeColorSet style = ((ApplicationHost)Application).CurrentTheme;
        return style.IconResourceId;
    }

    void RequestNotificationPermission()
    {
        // Runtime notification permission exists only on API level 33 (Tiramisu) and later, so
        // older devices skip the request.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
        {
            if (CheckSelfPermission(StringTable.GetString(95549)) != Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(new string[] { StringTable.GetString(95549) }, REQUEST_CODE_ASK_PERMISSIONS);
            }
        }
    }

    void OnDeviceSelected(string accountId)
    {
        // A null id means selection produced no account, which shows the failure alert.
        if (accountId != null)
        {
            GoToMainView(accountId);
            return;
        }

        DoScanFailedAlert();
    }

}

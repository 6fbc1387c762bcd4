/*
 * Runs a full-screen dashboard of gauges and widgets that is tied to a logging session with
 * optional GPS tracking. Before this screen navigates away, it sets one of three flags
 * (needsSettingsRestore, needsPageRestore or dashboardDirty); ViewWillAppear clears that flag and
 * picks the matching rebuild. RestoreViewState does nothing more while any flag is still set, so
 * it only runs its full work once a flag has been cleared or none was set. System bars are hidden
 * when the screen appears or regains focus and shown again when it disappears. Logging and session
 * callbacks refresh the button widgets and start or stop the refresh timer.
 */
using System;
using System.Collections.Generic;

using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Core.View;

using EvbeFen.Logging;

using DrareTo;

/// <summary>
/// Dashboard view controller.
/// </summary>
internal partial class DashboardController : LocationLoggerBase<BlockWriter>, IDashboardHost
{
    protected override int ToolbarId
    {
        get { return Resource.Id.screen_toolbar; }
    }

    protected override int OptionsMenuId
    {
        get { return Resource.Menu.live_dashboard_menu; }
    }

    #region Private/protected attributes

    const int MaxGaugeCount = 100;
    string DashboardName;
    DashboardFile Dashboard;

    FrameLayout RootLayout;
    ImageView HeaderIcon;
    TextView TitleText;
    ImageView BackgroundImage;
    ImageView[] PageImages;
    PagedScrollView pageScroller;
    DashboardAbsoluteLayout DashboardLayout;
    PageIndicatorView pageIndicator;

    Android.Views.View Overlay;
    DelayedTask fadeTimer;

    DashboardGridView[] gridViews;

    AndroidX.AppCompat.Widget.Toolbar topToolbar;
    AndroidX.AppCompat.Widget.Toolbar bottomToolbar;
    Android.Views.GestureDetector gestureDetector;

    ImageButton MenuButton;
    ImageButton BackButton;
    ImageButton InfoButton;

    /// <summary>
    /// Assign through this property rather than the joypadView field, so the navigation buttons are
    /// updated to match the selected joypad.
    /// </summary>
    private DashboardJoypadView SelectedJoypad
    {
        get { return joypadView; }
        set
        {
            joypadView = value;
            UpdateNavigationButtons();
        }
    }

    DashboardJoypadView joypadView;

    /// <summary>
    /// Treated as true once fadeTimer has been assigned; the timer's presence marks that a widget
    /// layout exists.
    /// </summary>
    bool HasWidgetLayout
    {
        get { return fadeTimer != null; }
    }

    int PageCount;
    int currentPage;
    bool isExpanded;
    Rect screenBounds;
    bool isEditing;
    ParamBlock[] Items;
    IReadOnlyDictionary<LogParam, LogParam> UnitMap;
    Binding[][] bindingGroups;
    DelayedTask leftWidget;
    DelayedTask hideTimer;

    bool IsCompact;
    /// <summary>
    /// Set just before pushing the profile editor and consumed by ViewWillAppear when the editor is
    /// popped.
    /// </summary>
    bool needsSettingsRestore;
    /// <summary>
    /// Set just before pushing the dashboard list, so the return can check whether the active
    /// dashboard changed.
    /// </summary>
    bool needsPageRestore;
    bool dashboardDirty;
    #endregion

    #region Public/internal functions

    public const int DefaultInterval = 30;
    #endregion

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(85272);
        CurrentTheme = ((ApplicationHost)Activity.Application).CurrentTheme;
    }

    public override void DeInit()
    {
        // Logging and location tracking are stopped before base teardown, so neither keeps running
        // after this controller is gone.
        if (Controller.IsLogging)
        {
            StopLogging();
        }
        if (LogGpsCoordinates)
        {
            PauseLocationTracking();
        }
        base.DeInit();
    }

    public override void WindowFocusChanged(bool hasFocus)
    {
        base.WindowFocusChanged(hasFocus);

        // Bars are hidden again each time the window regains focus, because other windows or
        // dialogs can bring them back.
        if (hasFocus)
        {
            ApplyImmersiveMode();
        }
    }

    void RefreshSystemBars()
    {
        ApplyImmersiveMode();
    }

    /// <summary>
    /// Removes the system menu and makes the whole screen fullscreen.
    /// </summary>
    void ApplyImmersiveMode()
    {
        WindowInsetsControllerCompat controller;
        controller = WindowCompat.GetInsetsController(this.Window, this.Window.DecorView);
        // With swipe behaviour the user can pull the bars in briefly, and they hide again on their
        // own instead of staying visible.
        controller.SystemBarsBehavior = WindowInsetsControllerCompat.BehaviorShowTransientBarsBySwipe;
        controller.Hide(WindowInsetsCompat.Type.SystemBars());
    }

    void ShowSystemBars()
    {
        var controller = WindowCompat.GetInsetsController(this.Window, this.Window.DecorView);
        controller.Show(WindowInsetsCompat.Type.SystemBars());
    }

    public override void LoadView()
    {
        View = CreateLayout();
        Toolbar = topToolbar;
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // call this here to enable fullscreen when the app has been re-started
        ApplyImmersiveMode();

        // First push onto the navigation stack builds everything from scratch and starts logging;
        // the return skips the restore branches below.
        if (IsMovingToParentViewController)
        {
            RefreshDashboard();
            if (LogGpsCoordinates)
            {
                RequestLocationPermission();
            }
            StartLogging();
            return;
        }

        // Coming back from the profile editor: the dashboard object itself was edited, so items
        // are rebuilt before restoring the view.
        if (this.needsSettingsRestore)
        {
            this.needsSettingsRestore = false;
            BuildItems();
            RestoreViewState();
            return;
        }

        if (this.needsPageRestore)
        {
            this.needsPageRestore = false;

            var expectedDashboardState = GetActiveDashboardName();
            // A different dashboard was chosen in the list, so logging is restarted against the
            // newly refreshed dashboard instead of only restoring pages.
            if (expectedDashboardState != this.DashboardName)
            {
                if (Controller.IsLogging)
                {
                    StopLogging();
                }
                RefreshDashboard();
                StartLogging();
                return;
            }
            RestoreViewState();
            return;
        }

        if (this.dashboardDirty)
        {
            this.dashboardDirty = false;
            BuildItems();
            RestoreViewState();
        }
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        // Subscribed on appear and removed on disappear, so the indicator is not synced while
        // hidden and the handler is never added twice.
        this.pageScroller.ViewTreeObserver.ScrollChanged += SyncPageIndicator;
    }

    public override void ViewWillDisappear(bool animated)
    {
        this.pageScroller.ViewTreeObserver.ScrollChanged -= SyncPageIndicator;

        base.ViewWillDisappear(animated);
        // Bars are shown after base teardown so screens pushed on top are not left fullscreen.
        ShowSystemBars();
    }

    public override void RestoreViewState()
    {
        base.RestoreViewState();

        // Guards let ViewWillAppear clear its flag and rebuild first; a call made while a flag is
        // pending is skipped.
        if (this.needsSettingsRestore)
        {
            return;
        }
        if (this.needsPageRestore)
        {
            return;
        }
        if (this.dashboardDirty)
        {
            return;
        }
        UpdatePages();
        RefreshButtonWidgets();

        // Lookups are only needed while data is flowing.
        if (Controller.IsLogging)
        {
            BuildLookups();
        }

        var handler = new Handler(Looper.MainLooper);
        // Posting defers the page refresh until the current main-thread callback has finished.
        handler.Post(RefreshCurrentPage);
    }

    public override void ViewDidAttachToActivity()
    {
        base.ViewDidAttachToActivity();
        // Only single-tap confirmation is used, via the event, so the default listener is enough.
        this.gestureDetector = new GestureDetector(Activity, new GestureDetector.SimpleOnGestureListener());
        this.gestureDetector.SingleTapConfirmed += OnSingleTapConfirmed;
    }

    public override void ViewWillDetachFromActivity()
    {
        // Unsubscribed before the detector is dropped, so the handler does not stay attached to
        // it.
        this.gestureDetector.SingleTapConfirmed -= OnSingleTapConfirmed;
        this.gestureDetector = null;
        base.ViewWillDetachFromActivity();
    }

    public override bool PrepareOptionsMenu(IMenu menu)
    {
        // Compact mode swaps the menu between Edit/Settings and Done/Profile; Edit and Settings
        // are also disabled while the controller is busy.
        menu.FindItem(Resource.Id.DashboardEdit).SetVisible(!this.IsCompact);
        menu.FindItem(Resource.Id.DashboardSettings).SetVisible(!this.IsCompact);
        menu.FindItem(Resource.Id.menu_done).SetVisible(this.IsCompact);
        menu.FindItem(Resource.Id.DashboardProfile).SetVisible(this.IsCompact);

        menu.FindItem(Resource.Id.DashboardEdit).SetEnabled(!Controller.IsBusy);
        menu.FindItem(Resource.Id.DashboardSettings).SetEnabled(!Controller.IsBusy);

        return true;
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        // handle buttons defined in this method
        var id = item.ItemId;
        // Every case falls through to base, so globally defined items are still handled after
        // local ones.
        switch (id)
        {
            case Resource.Id.DashboardEdit:
                BeginEdit();
                break;
            case Resource.Id.menu_done:
                EndEdit();
                break;
            case Resource.Id.DashboardSettings:
                OpenSettingsPage();
                break;
            case Resource.Id.DashboardProfile:
                OpenProfileEditor();
                break;

            default:
                break;
        }
        // handle other buttons defined globally
        return base.OptionsItemSelected(item);
    }

    /// <summary>
    /// The widget's pixel rectangle is converted to dip units and stored on the control before it
    /// is placed on the current page.
    /// </summary>
    private void PositionWidget(PositionedWidget control)
    {
        Rect rect = GetWidgetRect(control);
        Rect dipRect = ToDipRect(rect);

        control.X = dipRect.Left;
        control.Y = dipRect.Top;
        control.Width = dipRect.Width();
        control.Height = dipRect.Height();

        AddWidgetToCurrentPage(control);
    }

    private void OpenSettingsPage()
    {
        var dashboardSelectorView = new DashboardListScreen();
        dashboardSelectorView.SelectionChanged += OnSettingsClosed;

        NavigationController.PushViewController(dashboardSelectorView, true);
        // Set after the push so that ViewWillAppear on return compares dashboard names.
        this.needsPageRestore = true;
    }

    private void OnSettingsClosed(object sender, EventArgs ev)
    {
        // A selection pops straight back to this controller, skipping any screens opened in
        // between.
        NavigationController.PopToViewController(this, true);
    }

    private void OpenProfileEditor()
    {
        var editorMenu = new DashboardSettingsScreen { Settings = this.Dashboard, CurrentProfile = this.DashboardName };

        NavigationController.PushViewController(editorMenu, true);
        this.needsSettingsRestore = true;
    }

    protected override void OnLoggingStateChanged(bool connected)
    {
        if (connected)
        {
            // A loading HUD covers the connection phase and is removed on disconnect; instrument
            // widgets are reset only on connect, after the buttons have been refreshed.
            ShowLoading();
        }
        else
        {
            HideHud();
        }
        RefreshButtonWidgets();

        if (connected)
        {
            ResetInstrumentWidgets();
        }
    }

    protected override void OnSessionStarted()
    {
        RefreshButtonWidgets();
        // The refresh timer only runs for the duration of a session.
        StartRefreshTimer();
    }

    protected override void OnSessionStopped()
    {
        StopRefreshTimer();
        RefreshButtonWidgets();
    }

    protected override void OnBeforeServiceStart()
    {
        RefreshButtonWidgets();
        // Back navigation stays blocked from service start until service stop.
        IsBackBlocked = true;
    }

    protected override void OnAfterServiceStop()
    {
        RefreshButtonWidgets();
        IsBackBlocked = false;
    }

    protected override void OnDataReceived(ChannelConfig logItem, int addedIx)
    {
        // Each received channel configuration is applied as a snapshot to the widgets.
        ApplyLogSnapshot(logItem);
    }
}

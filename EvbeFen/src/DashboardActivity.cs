/*
 * Runs a full-screen Android dashboard screen whose logic sits in a nested presenter, the
 * DashboardPageController type given by PresenterType. The activity forwards permission results
 * and widget size updates to that presenter. On a fresh start the presenter opens the active
 * dashboard, optionally starts location, and begins logging; otherwise it reapplies settings,
 * overlay state and instrument bindings, then scrolls to the initial page. Menu items switch
 * between two sets depending on isLocked. Instrument values refresh as logging samples arrive.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using DrareTo;

[Activity(Label = "Dashboard")]
partial class DashboardActivity : PresenterActivity
{
	public const int RequestCode = 30;

	/// <summary>
	/// The casts to DashboardPageController in this activity rely on the presenter being of this
	/// type; any other type would make them throw InvalidCastException.
	/// </summary>
	protected override Type PresenterType { get => typeof(DashboardPageController); }

    public override void OnWindowFocusChanged(bool hasFocus)
    {
        base.OnWindowFocusChanged(hasFocus);
        // This runs on every focus gain, not just once, so the full-screen setup is reapplied each
        // time the window gets focus back.
        if (hasFocus)
        {
            // The SDK level decides between the window-level decor-fits call and the older system
            // UI visibility flags.
            if ((int)Build.VERSION.SdkInt >= 30000)
                Window.SetDecorFitsSystemWindows(false);
            else
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.ImmersiveSticky | SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation);
        }
    }

	public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
	{
        ((DashboardPageController)Presenter).HandlePermissionResult(requestCode, permissions, grantResults);
	}

    public void UpdateWidget(XmlDashboardWidget widget) => ((DashboardPageController)Presenter).UpdateXmlWidgetSize(widget);

	private partial class DashboardPageController : LocationTracker<DashboardFileStore, DashboardActivity>, IJoypadListener
	{
		const int StateIdle = 0;
		const int StateLoading = 1;
		const int StateReady = 2;
		const int MaxItems = 100;

		string dashboardName;
		XmlDashboardFile dashboardFile;
		FrameLayout ContentFrame;
		ImageView OrientationIcon;
		TextView StatusLabel;
		ImageView backgroundImage;
		ImageView[] pageDots;
		PagedScrollView PageScroll;
		DashboardAbsoluteLayout pageLayout;
		PageIndicatorView pageIndicator;
		View Overlay;
		HandlerTimer HideTimer;
		DashboardGridView[] gridViews;
	    Toolbar topToolbar, bottomToolbar;
		GestureDetector Gestures;
	    ImageButton leftButton, LeftButton, RightButton;
	    DashboardJoypadView joypadView;
	    int pageCount, InitialPage;
	    bool hasSavedPage;
	    Rect ScreenBounds;
	    bool isDragging;
	    LogMessage[] gauges;
	    IReadOnlyDictionary<LogParam, LogParam> paramMap;
	    InstrumentBinding[][] InstrumentBindings;
	    HandlerTimer overlayPanel;
	    bool isLocked;

	    /// <summary>
	    /// Assigning a joypad also refreshes the pause/play button, so the button follows the
	    /// current selection.
	    /// </summary>
	    DashboardJoypadView selectedJoypad { get => joypadView; set { joypadView = value; UpdatePausePlayButton(); } }

	    bool HasModel => HideTimer != null;

	    protected override void OnCreateWithState(Bundle savedInstanceState)
		{
			base.OnCreateWithState(savedInstanceState);

			Activity.SetContentView(CreateView());
			Activity.SetActionBar(topToolbar);
			// The listener does nothing itself; only SingleTapConfirmed is used, routed to
			// onClickHandler, and OnDestroyed unsubscribes it.
			Gestures = new GestureDetector(Activity, new GestureDetector.SimpleOnGestureListener());

			Gestures.SingleTapConfirmed += onClickHandler;

			// A fresh start opens the dashboard and starts logging, then returns early. A
			// recreated activity skips that and only restores the UI from the controller's
			// existing state.
			if (Activity.IsFreshStart)
			{
				OpenActiveDashboard();
				if (LogGpsCoordinates)
					InitializeLocation();
				StartLogging();
				return;
			}

			ApplyDashboardSettings();
			UpdateProgressOverlay();
			UpdateLoggingChanged();
			RefreshInstrumentBindings();
			if (LogGpsCoordinates)
				UpdateStatusText();

			// Posting to the main looper queues the scroll until the current callback has
			// returned, rather than running it in the middle of creation.
			new Android.OS.Handler(Looper.MainLooper).Post(ScrollToInitialPage);
		}

		protected override void OnResumed()
		{
			base.OnResumed();

			// When not locked, resuming hides the top toolbar, stops the hide timer and clears any
			// drag in progress.
			if (!isLocked)
			{
				StopHideTimer();
				topToolbar.Visibility = ViewStates.Gone;
				isDragging = false;
			}
		}

		protected override void OnDestroyed()
		{
			Gestures.SingleTapConfirmed -= onClickHandler;
			Gestures = null;

			// Logging and location stop only when the activity is truly finishing. A destroy that
			// is not finishing, such as a recreation, leaves them running.
			if (Activity.IsFinishing)
			{
				if (Writer.IsRunning)
					StopLogging();

				if (LogGpsCoordinates)
					PauseLocationUpdates();
			}

			base.OnDestroyed();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			Activity.MenuInflater.Inflate(Resource.Menu.dashboard, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
	        // isLocked picks the menu set: edit and list when false, Done and options when true.
	        // Edit and list are also disabled while Writer.IsOpen.
	        menu.FindItem(Resource.Id.mnu_edit).SetVisible(!isLocked);
			menu.FindItem(Resource.Id.mnu_list).SetVisible(!isLocked);
			menu.FindItem(Resource.Id.mnu_Done).SetVisible(isLocked);
			menu.FindItem(Resource.Id.mnu_options).SetVisible(isLocked);
			menu.FindItem(Resource.Id.mnu_edit).SetEnabled(!Writer.IsOpen);
			menu.FindItem(Resource.Id.mnu_list).SetEnabled(!Writer.IsOpen);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;

			if (id == Resource.Id.mnu_Done)
				LeaveEditMode();
			else if (id == Resource.Id.mnu_edit)
	            EnterEditMode();
	        else if (id == Resource.Id.mnu_list)
				Activity.StartActivityOnce(typeof(DashboardManagerActivity), 0);
			else if (id == Resource.Id.mnu_options)
				OpenOptions();

			return base.OnOptionsItemSelected(item);
	    }

		public void UpdateXmlWidgetSize(XmlDashboardWidget widget)
		{
			// The widget's size is converted to dips and written back into the widget. For
			// example, a Rect with Left 10 and Right 110 gives Width 100. The grid view is then
			// rebuilt from the updated widget.
			var sizeInfo = GetSize(widget);
			var screenRect = PixelsToDips(sizeInfo);

			widget.X = screenRect.Left;
			widget.Y = screenRect.Top;
			widget.Width = screenRect.Width();
			widget.Height = screenRect.Height();

			GenerateNewGridView(widget);
		}

		void OpenOptions()
		{
			// These static fields are set before the options activity starts. Request code 2
			// matches case 2 in OnActivityResult.
			OptionsActivity.Dashboard = dashboardFile;
			OptionsActivity.DashboardFileName = dashboardName;
			Activity.StartActivityOnce(typeof(OptionsActivity), 2);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			switch (requestCode)
			{
				case 0:
					// Result code 2 from the dashboard manager means the dashboard changed. Any
					// running log is stopped before the active dashboard is reopened and logging
					// restarts.
					if ((int)resultCode == 2)
					{
						if (Writer.IsRunning)
							StopLogging();

						OpenActiveDashboard();
						StartLogging();
					}
					break;

				case 1:
					// Case 1 reloads the file before applying settings. Case 2 only reapplies
					// settings and rebinds instruments.
					ReloadDashboardFile();
					ApplyDashboardSettings();
					break;

				case 2:
					ApplyDashboardSettings();
					RefreshInstrumentBindings();
					break;
			}
		}

		protected override void OnLoggingToggled(bool busy)
		{
			// While busy, a progress indicator is shown. Instrument values are cleared only after
			// the logging UI has been updated.
			if (busy)
				Activity.ShowProgress(null, -1);
			else
				Activity.HideProgress();

			UpdateLoggingChanged();

			if (busy)
				ClearInstrumentValues();
		}

		protected override void OnLoggingStarted()
		{
			UpdateLoggingChanged();
			// Periodic updates start after the UI reflects that logging has started. On stop, they
			// end before the UI is refreshed.
			StartPeriodicUpdates();
		}

		protected override void OnLoggingStopped()
		{
			StopPeriodicUpdates();
			UpdateLoggingChanged();
		}

		protected override void OnServiceStarted()
		{
			UpdateLoggingChanged();
			// IsBusy follows the service: it is set when the service starts and cleared when it
			// stops.
			IsBusy = true;
		}

		protected override void OnServiceStopped()
		{
			UpdateLoggingChanged();
			IsBusy = false;
		}

		protected override void OnSampleAvailable(TimingProfile profile, int index)
		{
			UpdateInstrumentValues(profile);
		}
	}
}

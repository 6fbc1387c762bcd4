/*
 * Shows a live list of logged parameters and lets the user open or close a log session, add marks
 * and flush data. Init calls LoadSelections, which fills logParams before ViewDidLoad builds the
 * list adapter from it. ViewWillAppear starts logging when the screen is first pushed. It calls
 * Reload when a pushed selection or profile screen has set needsReload. The base-class callbacks
 * (session, service and data events) keep the buttons, loading indicator, count text and options
 * menu in step with the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Logging;

internal class LogListScreen : LocationLoggerBase<LogSessionController>
{
	/// <summary>
	/// Taken from Controller.Parameters after LoadSelections sets the channels, and handed to every
	/// new LogParamAdapter.
	/// </summary>
	private LogParam[] logParams;

	/// <summary>
	/// Last config received in OnDataReceived, kept so an adapter created later in ViewDidLoad can
	/// be given it; Reload sets it back to null.
	/// </summary>
	private ChannelConfig channelConfig;

	private LogParamAdapter adapter;

	private bool isLoading;

	/// <summary>
	/// Set by the selection and profile screens' events and consumed in ViewWillAppear when this
	/// screen shows again.
	/// </summary>
	private bool needsReload;

	private Android.Widget.ListView paramList;

	private Android.Widget.LinearLayout flushLayout;

	private Android.Widget.ProgressBar loadingProgress;

	private Android.Widget.TextView gpsStatusText;

	private Android.Widget.TextView countText;

	private Android.Widget.Button startStopButton;

	private Android.Widget.Button addMarkButton;

	private Android.Widget.Button flushButton;

	protected override int LayoutId => Resource.Layout.live_log;

	protected override int ToolbarId => Resource.Id.screen_toolbar;

	protected override int OptionsMenuId => Resource.Menu.live_log_menu;

	[Bind(Resource.Id.item_list)]
	private Android.Widget.ListView ParamList
	{
		get
		{
			return paramList;
		}
		set
		{
			paramList = value;
		}
	}

	[Bind(Resource.Id.LogFlushLayout)]
	private Android.Widget.LinearLayout FlushLayout
	{
		get
		{
			return flushLayout;
		}
		set
		{
			flushLayout = value;
		}
	}

	[Bind(Resource.Id.LogLoading)]
	private Android.Widget.ProgressBar LoadingProgress
	{
		get
		{
			return loadingProgress;
		}
		set
		{
			loadingProgress = value;
		}
	}

	[Bind(Resource.Id.status_text)]
	private Android.Widget.TextView GpsStatusText
	{
		get
		{
			return gpsStatusText;
		}
		set
		{
			gpsStatusText = value;
		}
	}

	[Bind(Resource.Id.LogCount)]
	private Android.Widget.TextView CountText
	{
		get
		{
			return countText;
		}
		set
		{
			countText = value;
		}
	}

	[Bind(Resource.Id.LogStartStop)]
	private Android.Widget.Button StartStopButton
	{
		get
		{
			return startStopButton;
		}
		set
		{
			startStopButton = value;
		}
	}

	[Bind(Resource.Id.LogAddMark)]
	private Android.Widget.Button AddMarkButton
	{
		get
		{
			return addMarkButton;
		}
		set
		{
			addMarkButton = value;
		}
	}

	[Bind(Resource.Id.LogFlush)]
	private Android.Widget.Button FlushButton
	{
		get
		{
			return flushButton;
		}
		set
		{
			flushButton = value;
		}
	}

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(84920);
		// Selections are loaded here so logParams is already filled when ViewDidLoad creates the
		// adapter.
		LoadSelections();
	}

	public override void LoadView()
	{
		base.LoadView();
		// The footer and header views are inflated with a null parent and attached directly to the
		// list.
		Android.Widget.ListView listView = base.View.FindViewById<Android.Widget.ListView>(Resource.Id.item_list);
		listView.AddFooterView(((Android.App.Activity)Activity).LayoutInflater.Inflate(Resource.Layout.live_log_footer, null));
		listView.AddHeaderView(((Android.App.Activity)Activity).LayoutInflater.Inflate(Resource.Layout.live_log_header, null));
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		adapter = new LogParamAdapter(Activity, logParams);
		// Data may already have arrived before the view loaded; if none has, the adapter keeps its
		// default config.
		if (channelConfig != null)
		{
			adapter.SetConfig(channelConfig);
		}
		((Android.Widget.AdapterView<Android.Widget.IListAdapter>)ParamList).Adapter = adapter;
		((Android.Views.View)GpsStatusText).Visibility = ((!SettingsManager.Instance.Settings.GpsCoordinatesInLogFiles) ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible);
		((Android.Views.View)StartStopButton).Click += new System.EventHandler(OnStartStopClick);
		((Android.Views.View)AddMarkButton).Click += new System.EventHandler(OnAddMarkClick);
		// The flush button is optional in the layout; when it is absent, no handler is attached
		// and the flush layout is hidden below.
		if (FlushButton != null)
		{
			((Android.Views.View)FlushButton).Click += new System.EventHandler(OnFlushClick);
		}
		((Android.Views.View)FlushLayout).Visibility = ((object)FlushButton == null) ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
		// Brings buttons, list visibility and subtitle in line with the controller's current state
		// before the first display.
		UpdateButtons();
		UpdateLoadingState();
		UpdateSubtitle();
		if (LogGpsCoordinates)
		{
			UpdateStatusText();
		}
	}

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);
		// On first push, location permission is requested before logging starts, but only when GPS
		// coordinates are logged.
		if (IsMovingToParentViewController)
		{
			if (LogGpsCoordinates)
			{
				RequestLocationPermission();
			}
			StartLogging();
		}
		else if (needsReload)
		{
			// The flag is cleared before Reload so a later reappearance does not reload again
			// without a new change.
			needsReload = false;
			Reload();
		}
	}

	public override void DeInit()
	{
		// Logging is stopped before location tracking pauses and before base teardown.
		StopLogging();
		if (LogGpsCoordinates)
		{
			PauseLocationTracking();
		}
		base.DeInit();
	}

	public override bool CreateOptionsMenu(Android.Views.IMenu menu)
	{
		// While back is blocked the menu is not shown; OnBeforeServiceStart and OnAfterServiceStop
		// toggle the flag and rebuild the menu.
		if (IsBackBlocked)
		{
			return false;
		}
		bool result = base.CreateOptionsMenu(menu);
		// The settings action is visible only when no profile path is set.
		menu.FindItem(Resource.Id.action_settings).SetVisible(SettingsManager.Instance.GetProfilePath() == null);
		return result;
	}

	public override bool OptionsItemSelected(Android.Views.IMenuItem item)
	{
		int itemId = item.ItemId;
		if (itemId != Resource.Id.LogProfiles)
		{
			if (itemId == Resource.Id.action_settings)
			{
				LogParamSelectionActivity selectionActivity = new LogParamSelectionActivity();
				NavigationController.PushViewController(selectionActivity, animated: true);
				// Only marks the screen for reload; the reload itself happens in ViewWillAppear
				// when the user returns.
				selectionActivity.SelectionChanged += new System.EventHandler(OnParamSelectionChanged);
				return true;
			}
		}
		else
		{
			ProfileListViewController profileList = new ProfileListViewController();
			NavigationController.PushViewController(profileList, animated: true);
			profileList.ProfileChanged += new System.EventHandler<string>(OnProfileChanged);
			// Clearing only pops back to this screen and does not set needsReload.
			profileList.Cleared += new System.EventHandler(OnProfileCleared);
			return true;
		}
		return base.OptionsItemSelected(item);
	}

	private void OnParamSelectionChanged(object sender, System.EventArgs e)
	{
		needsReload = true;
	}

	private void OnProfileChanged(object sender, string profile)
	{
		needsReload = true;
		NavigationController.PopToViewController(this, animated: true);
	}

	private void OnProfileCleared(object sender, System.EventArgs e)
	{
		NavigationController.PopToViewController(this, animated: true);
	}

	private void Reload()
	{
		// A running session is stopped before the channels are replaced, and logging restarts at
		// the end of Reload.
		if (Controller.IsRunning)
		{
			StopLogging();
		}
		UpdateSubtitle();
		InvalidateOptionsMenu();
		LoadSelections();
		// A new adapter is needed because LoadSelections replaced logParams; the old config is
		// dropped because it belongs to the previous channel set.
		adapter = new LogParamAdapter(Activity, logParams);
		((Android.Widget.AdapterView<Android.Widget.IListAdapter>)ParamList).Adapter = adapter;
		channelConfig = null;
		adapter.SetConfig(null);
		StartLogging();
	}

	protected override void OnLoggingStateChanged(bool loading)
	{
		isLoading = loading;
		UpdateLoadingState();
	}

	protected override void OnSessionStarted()
	{
		UpdateButtons();
	}

	protected override void OnSessionStopped()
	{
		UpdateButtons();
	}

	protected override void OnBeforeServiceStart()
	{
		UpdateButtons();
		IsBackBlocked = true;
		InvalidateOptionsMenu();
	}

	protected override void OnAfterServiceStop()
	{
		UpdateButtons();
		IsBackBlocked = false;
		InvalidateOptionsMenu();
	}

	protected override void OnDataReceived(ChannelConfig config, int count)
	{
		channelConfig = config;
		adapter.SetConfig(config);
		// The count is formatted into a localized template and replaces the idle text set by
		// UpdateButtons.
		CountText.Text = string.Format(StringTable.GetString(84984), (object)count);
	}

	protected override void SetSubtitle(string text, Android.Graphics.Color color)
	{
		Android.Text.SpannableString spannableString = new Android.Text.SpannableString(text);
		// The colour span covers the whole text, from 0 to text.Length, with no span flags.
		spannableString.SetSpan(new Android.Text.Style.ForegroundColorSpan(color), 0, text.Length, 0);
		GpsStatusText.TextFormatted = spannableString;
	}

	private void LoadSelections()
	{
		ParamBlock[] selections = SettingsManager.Instance.GetLogSelections();
		ParamBlock[] converted = ConvertUnits(selections);
		// Units are converted first, and blocks left with no parameters are then dropped. Example:
		// blocks holding 3, 0 and 2 parameters leave two channels.
		Controller.Channels = FilterNonEmpty(converted);
		logParams = Controller.Parameters;
	}

	private void UpdateButtons()
	{
		// Start/stop is enabled only while running; its label and tint depend on whether a session
		// is open, and the toolbar is hidden while a session is open.
		bool isRunning = Controller.IsRunning;
		bool isOpen = Controller.IsOpen;
		((Android.Views.View)StartStopButton).Enabled = isRunning;
		((Android.Widget.TextView)StartStopButton).Text = ((!isOpen) ? StringTable.GetString(84547) : StringTable.GetString(84597));
		// The success or error tint and white text are applied only when the Tuner setting equals
		// its default value.
		if (SettingsManager.Instance.Tuner == default)
		{
			((Android.Views.View)StartStopButton).BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf((!isOpen) ? StatusColors.SuccessColor : StatusColors.ErrorColor);
			((Android.Widget.TextView)StartStopButton).SetTextColor(Android.Graphics.Color.White);
		}
		((Android.Views.View)AddMarkButton).Enabled = isOpen;
		if (FlushButton != null)
		{
			((Android.Views.View)FlushButton).Enabled = isRunning;
		}
		// When not running, the count text is reset to a fixed string until OnDataReceived reports
		// a count again.
		if (!isRunning)
		{
			CountText.Text = StringTable.GetString(84618);
		}
		((Android.Views.View)Toolbar).Visibility = (isOpen ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible);
	}

	/// <summary>
	/// The list and the progress bar swap visibility, using Invisible rather than Gone so the
	/// layout keeps its space.
	/// </summary>
	private void UpdateLoadingState()
	{
		((Android.Views.View)ParamList).Visibility = (isLoading ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible);
		((Android.Views.View)LoadingProgress).Visibility = (isLoading ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible);
	}

	/// <summary>
	/// With no profile path the subtitle is empty. A profile with an empty name gets a fallback
	/// string. Any failure to load the profile shows a different string.
	/// </summary>
	private void UpdateSubtitle()
	{
		string logProfileName = SettingsManager.Instance.GetProfilePath();
		if (logProfileName != null)
		{
			try
			{
				string text = LogProfile.Load(logProfileName).Name;
				Subtitle = ((text != "") ? text : StringTable.GetString(84662));
			}
			catch
			{
				Subtitle = StringTable.GetString(83991);
			}
		}
		else
		{
			Subtitle = "";
		}
	}

	/// <summary>
	/// Keeps only blocks whose Parameters array is non-empty, preserving their order.
	/// </summary>
	private static ParamBlock[] FilterNonEmpty(IEnumerable<ParamBlock> blocks)
	{
		IEnumerable<ParamBlock> source = blocks;
		return Enumerable.ToArray(Enumerable.Where(source, block => block.Parameters.Length != 0));
	}

	/// <summary>
	/// Toggles on IsOpen, not IsRunning, so the button closes an open session and otherwise sets
	/// one up.
	/// </summary>
	private void OnStartStopClick(object sender, System.EventArgs e)
	{
		if (Controller.IsOpen)
		{
			TeardownLogging();
		}
		else
		{
			SetupLogging();
		}
	}

	private void OnAddMarkClick(object sender, System.EventArgs e)
	{
		// Advances the controller's row counter and then shows a success message.
		Controller.IncrementRowCounter();
		ShowSuccess(StringTable.GetString(84080));
	}

	private void OnFlushClick(object sender, System.EventArgs e)
	{
		Controller.Flush();
	}

	/// <summary>
	/// Builds new blocks with the same header, passing each parameter through UnitConverter with
	/// the units setting read for every parameter.
	/// </summary>
	private static ParamBlock[] ConvertUnits(ParamBlock[] blocks)
	{
		ParamBlock[] source = blocks;
		return Enumerable.ToArray(Enumerable.Select(source, block => new ParamBlock(block.Header, Enumerable.ToArray(Enumerable.Select(block.Parameters, param => UnitConverter.ConvertLogParam(param, SettingsManager.Instance.Settings.Units))))));
	}
}

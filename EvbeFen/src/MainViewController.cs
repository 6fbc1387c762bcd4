/*
 * Shows one of three panels (progress, error, or a list of info rows) and runs the loading
 * sequence that decides which one appears. The sequence connects if needed, reads a status code
 * and then either selects a pending vehicle or initializes, calling ShowFailure on any stop.
 * screenMode and the saved text fields record the last panel shown, so ViewDidLoad can rebuild it
 * without loading again. Tapping a row pushes the screen chosen by its key, and isNavigating
 * blocks further pushes until ViewDidAppear clears it. A vehicle chosen in a pushed picker pops
 * back here, sets pendingVehicleId and loads again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using Android.App;
using Android.Content;

internal class MainViewController : HudViewControllerBase
{
	/// <summary>
	/// Icons for rows that are not LabeledPair, looked up by the row's Key in ToListItem. Several
	/// keys share one icon id, and a key missing from this table gives a text-only row.
	/// </summary>
	private static readonly IReadOnlyDictionary<string, int> statusIcons = new Dictionary<string, int>
	{
		[StringTable.GetString(100316)] = Resource.Id.ButtonRetry,
		[StringTable.GetString(100350)] = 2131165421,
		[StringTable.GetString(99887)] = Resource.Id.InputValue,
		[StringTable.GetString(99877)] = Resource.Id.remote_sent_count,
		[StringTable.GetString(99927)] = 2131165434,
		[StringTable.GetString(99354)] = 2131165418,
		[StringTable.GetString(99457)] = 2131165435,
		[StringTable.GetString(99511)] = 2131165419,
		[StringTable.GetString(99498)] = 2131165422,
		[StringTable.GetString(99493)] = 2131165429,
		[StringTable.GetString(99544)] = 2131165427,
		[StringTable.GetString(99525)] = 2131165427,
		[StringTable.GetString(99570)] = 2131165430,
		[StringTable.GetString(101158)] = Resource.Id.LabelSuccessCount,
		[StringTable.GetString(101307)] = Resource.Id.LabelTotalCount,
		[StringTable.GetString(100453)] = Resource.Id.LabelTotalCount,
		[StringTable.GetString(100504)] = Resource.Id.LabelTotalCount,
		[StringTable.GetString(100516)] = 2131165424,
		[StringTable.GetString(100586)] = 2131165432,
		[StringTable.GetString(102242)] = 2131165433,
		[StringTable.GetString(102275)] = 2131165424,
		[StringTable.GetString(102321)] = 2131165434,
		[StringTable.GetString(102360)] = Resource.Id.LabelTotalCount,
		[StringTable.GetString(101961)] = Resource.Id.LabelTotalCount,
		[StringTable.GetString(102006)] = 2131165431
	};

	/// <summary>
	/// Icon for LabeledPair rows whose Label is empty or has no entry in productIcons.
	/// </summary>
	private static readonly int defaultIcon = Resource.Id.LabelTotalCount;

	/// <summary>
	/// Icons for LabeledPair rows, looked up by Label rather than Key.
	/// </summary>
	private static readonly IReadOnlyDictionary<string, int> productIcons = new Dictionary<string, int>
	{
		[StringTable.GetString(101760)] = 2131165436,
		[StringTable.GetString(101815)] = 2131165437,
		[StringTable.GetString(101803)] = 2131165438,
		[StringTable.GetString(101849)] = 2131165439,
		[StringTable.GetString(101840)] = 2131165440,
		[StringTable.GetString(101414)] = 2131165441,
		[StringTable.GetString(101589)] = 2131165442,
		[StringTable.GetString(101620)] = 2131165443,
		[StringTable.GetString(127832)] = 2131165444,
		[StringTable.GetString(127706)] = 2131165445,
		[StringTable.GetString(127101)] = 2131165446,
		[StringTable.GetString(127092)] = 2131165447,
		[StringTable.GetString(127117)] = 2131165448,
		[StringTable.GetString(127148)] = 2131165449,
		[StringTable.GetString(128833)] = 2131165450,
		[StringTable.GetString(128878)] = 2131165451,
		[StringTable.GetString(128926)] = 2131165452,
		[StringTable.GetString(128629)] = 2131165453
	};

	/// <summary>
	/// Starts as Idle, the enum's zero value, so the first ViewDidLoad starts a load. Later values
	/// only rebuild the recorded panel.
	/// </summary>
	private ScreenMode screenMode;
	/// <summary>
	/// Saved by ShowProgress so ViewDidLoad can show the same text and cancel state again.
	/// </summary>
	private string progressMessage;
	private bool progressCancelable;
	/// <summary>
	/// Saved by ShowErrorPanel so a recreated view shows the same error and Select button state.
	/// </summary>
	private string errorTitle;
	private string errorDetail;
	private bool errorShowsSelect;
	/// <summary>
	/// Set once OpenScreen pushes a screen and cleared in ViewDidAppear. Until then, further row
	/// taps are ignored, so a double tap cannot push two screens.
	/// </summary>
	private bool isNavigating;
	/// <summary>
	/// When set, LoadAsync selects this vehicle instead of calling InitializeAsync.
	/// </summary>
	private string pendingVehicleId;
	/// <summary>
	/// A new source is created before each select or initialize step. OnCancelClick cancels
	/// whichever source is current.
	/// </summary>
	private CancellationTokenSource cancellation;
	/// <summary>
	/// Rows from BuildInfoRows, in the same order as the adapter's items, so a click position
	/// indexes this array directly.
	/// </summary>
	private PairBase[] items;
	/// <summary>
	/// Holds the last dialog created, so it can be dismissed when the view detaches.
	/// </summary>
	private Dialog dialog;
	private string accountId;

	protected override int LayoutId
	{
		get
		{
			return Resource.Layout.main_view_controller_screen;
		}
	}

	protected override int ToolbarId
	{
		get
		{
			return Resource.Id.screen_toolbar;
		}
	}

	[Bind(Resource.Id.content_view)] private View RootView { get; set; }

	[Bind(Resource.Id.item_list)] private ListView ItemList { get; set; }

	[Bind(Resource.Id.progress_panel)] private RelativeLayout ProgressPanel { get; set; }

	[Bind(Resource.Id.progress_indicator)] private ProgressBar ProgressIndicator { get; set; }

	[Bind(Resource.Id.progress_text_2)] private TextView ProgressText { get; set; }

	[Bind(Resource.Id.cancel_button)] private Button CancelButton { get; set; }

	[Bind(Resource.Id.error_panel)] private RelativeLayout ErrorPanel { get; set; }

	[Bind(Resource.Id.retry_button_2)] private Button RetryButton { get; set; }

	[Bind(Resource.Id.select_vehicle_button)] private Button SelectVehicleButton { get; set; }

	[Bind(Resource.Id.error_text)] private TextView ErrorText { get; set; }

	[Bind(Resource.Id.error_detail_text)] private TextView ErrorDetailText { get; set; }

	/// <summary>
	/// True from Init until DeInit. It is static, so it reflects the most recent instance.
	/// </summary>
	public static bool IsActive
	{
		get;
		private set;
	}

	public string AccountId
	{
		get
		{
			return accountId;
		}
		set
		{
			accountId = value;
		}
	}

	public override void Init()
	{
#pragma warning disable 618
		base.Init();
#pragma warning restore 618
		IsActive = true;
	}

	public override void DeInit()
	{
		IsActive = false;
#pragma warning disable 618
		base.DeInit();
#pragma warning restore 618
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		// Insets are handled by OnApplyWindowInsets, which pads the root and the list itself.
		InsetsExtensions.SetWindowInsetsListener(RootView, new ApplyWindowInsetsCompat(OnApplyWindowInsets));

		// Idle starts a real load. The other modes only redraw the saved panel, so a recreated
		// view does not repeat connecting and reading.
		switch (screenMode)
		{
			case ScreenMode.Idle:
				StartLoading();
				break;
			case ScreenMode.ShowMessage:
				ShowProgress(progressMessage, progressCancelable);
				break;
			case ScreenMode.ShowDetails:
				ShowErrorPanel(errorTitle, errorDetail, errorShowsSelect);
				break;
			case ScreenMode.LoadItems:
				ShowItems();
				break;
		}

		ItemList.ItemClick += OnItemClick;
		SelectVehicleButton.Click += OnSelectVehicleClick;
		RetryButton.Click += OnRetryClick;
		CancelButton.Click += OnCancelClick;
	}

	/// <summary>
	/// Returning here ends any session SettingsManager still holds, such as one OpenScreen created
	/// for the screen just popped. It also reopens row navigation.
	/// </summary>
	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		if (SettingsManager.Instance.HasSession)
		{
			SettingsManager.Instance.ReleaseSession();
		}
		isNavigating = false;
	}

	/// <summary>
	/// A showing dialog is dismissed before the view leaves its activity, so it is not left
	/// attached to a window that is going away.
	/// </summary>
	public override void ViewWillDetachFromActivity()
	{
		if (dialog != null)
		{
			if (dialog.IsShowing)
			{
				dialog.Dismiss();
			}
			dialog = null;
		}
		base.ViewWillDetachFromActivity();
	}

	/// <summary>
	/// The mode becomes ShowMessage before the load begins, so a view rebuilt mid-load shows
	/// progress instead of starting a second load. The task is not awaited, and RunAsync reports
	/// its own outcome through the panels.
	/// </summary>
	private void StartLoading() {
		ShowProgress("", false);
		screenMode = ScreenMode.ShowMessage;
		TaskExtensions.Forget(RunAsync());
	}

	/// <summary>
	/// The cancel button is made Invisible rather than Gone, so it keeps its space in the layout.
	/// This method does not change screenMode; callers do that.
	/// </summary>
	private void ShowProgress(string message, bool cancelable) {
		ProgressPanel.Visibility = ViewStates.Visible;
		Title = StringTable.GetString(114336);
		ErrorPanel.Visibility = ViewStates.Gone;
		ProgressText.Text = message;
		ItemList.Visibility = ViewStates.Gone;
		CancelButton.Visibility = cancelable ? ViewStates.Visible : ViewStates.Invisible;
		progressMessage = message;
		progressCancelable = cancelable;
	}

	/// <summary>
	/// Shows the error panel without touching screenMode, which lets ViewDidLoad redraw it.
	/// ShowFailure is the form that also records the mode.
	/// </summary>
	private void ShowErrorPanel(string title, string detail, bool showSelect = false) {
		ProgressPanel.Visibility = ViewStates.Gone;
		ErrorPanel.Visibility = ViewStates.Visible;
		ErrorText.Text = title;
		Title = StringTable.GetString(114134);
		ItemList.Visibility = ViewStates.Gone;
		ErrorDetailText.Text = detail;
		SelectVehicleButton.Visibility = showSelect ? ViewStates.Visible : ViewStates.Invisible;
		errorTitle = title;
		errorDetail = detail;
		errorShowsSelect = showSelect;
	}

	/// <summary>
	/// Rows are rebuilt from SettingsManager on every call, including a redraw in ViewDidLoad, so
	/// the list reflects the current state. Every row gets the same second icon id.
	/// </summary>
	private void ShowItems() {
		int iconId;
		QuickListItem[] listItems;

		ProgressPanel.Visibility = ViewStates.Gone;
		ErrorPanel.Visibility = ViewStates.Gone;
		ItemList.Visibility = ViewStates.Visible;
		Title = SettingsManager.Instance.CurrentVehicle.Name;
		iconId = 16842806;
		items = SettingsManager.Instance.BuildInfoRows();
		listItems = items.Select(item => ToListItem(item, iconId)).ToArray();
		ItemList.Adapter = new QuickListAdapter(Activity, listItems);
		LineWatcher.StartLineWatch();
	}

	/// <summary>
	/// Picks the row type. A LabeledPair with a label found in productIcons gets that icon, and one
	/// with an empty or unknown label gets defaultIcon. Any other pair whose Key is in statusIcons
	/// gets that icon, and all others become text-only rows. A LabeledPair never consults
	/// statusIcons.
	/// </summary>
	private static QuickListItem ToListItem(PairBase item, int iconId) {
		LabeledPair labeled = item as LabeledPair;
		if (labeled != null) {
			if (string.IsNullOrEmpty(labeled.Label)) {
				return new QuickListImageText(defaultIcon, iconId, item.Value, null);
			}
			if (productIcons.TryGetValue(labeled.Label, out int productIcon)) {
				return new QuickListImageText(productIcon, iconId, item.Value, null);
			}
			return new QuickListImageText(defaultIcon, iconId, item.Value, null);
		}
		if (statusIcons.TryGetValue(item.Key, out int statusIcon)) {
			return new QuickListImageText(statusIcon, iconId, item.Value, null);
		}
		return new QuickListText(item.Value, null);
	}

	/// <summary>
	/// Runs only after a fresh initialize. If the profile has Code26, Code27 or both, the matching
	/// feature names are added in that order and joined with a separator. They are then wrapped in
	/// fixed text and pushed as an HTML page without animation. With only one permission there is a
	/// single name and no separator.
	/// </summary>
	private void ShowPermissionNotice() {
		List<string> features;
		string joined;
		StringBuilder sbuilder;
		HtmlDetailController newController;

		DeviceProfile profile = SettingsManager.Instance.ResultState;
		bool hasCode27 = profile.HasPermission(ResponseCode.Code27);
		bool hasCode26 = profile.HasPermission(ResponseCode.Code26);
		if (hasCode26 || hasCode27) {

			features = new List<string>();

			if (hasCode26) features.Add(StringTable.GetString(113705));

			if (hasCode27) features.Add(StringTable.GetString(107286));

			joined = string.Join(StringTable.GetString(107305), features);
			sbuilder = new StringBuilder();

			sbuilder.Append(StringTable.GetString(107420) + joined + StringTable.GetString(107224));

			sbuilder.Append(StringTable.GetString(106813));

			sbuilder.Append(StringTable.GetString(108371));

			sbuilder.Append(StringTable.GetString(107352));

			sbuilder.Append(StringTable.GetString(106638));

			newController = new HtmlDetailController {
				HtmlContent = sbuilder.ToString()
			};
			NavigationController.PushViewController(newController, false);
		}
	}

	/// <summary>
	/// The row's Key is compared against each table string in turn, and the first match decides the
	/// screen. A key with no match is reported through ShowError.
	/// </summary>
	private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e) {
		PairBase item = items[e.Position];
		string key = item.Key;

		// A null key makes OpenScreen skip creating a session for this screen.
		if (key == StringTable.GetString(108102)) {
			OpenScreen(null, new QuickListController(), null);
		} else if (key == StringTable.GetString(108148)) {
			OpenScreen(key, new LogListScreen(), null);
		} else if (key == StringTable.GetString(108177)) {
			OpenScreen(key, new TuneScreen(), null);
		} else if (key == StringTable.GetString(108236)) {
			// The same key opens a different page depending on whether the calibration supports
			// tuning.
			if (SettingsManager.Instance.ResultState.Calibration.SupportsTuning) {
				OpenScreen(key, new TuningPage(), null);
			} else {
				OpenScreen(key, new SliderScreen(), null);
			}
		} else if (key == StringTable.GetString(108280)) {
			OpenScreen(key, new ModeSwitchPage(), null);
		} else if (key == StringTable.GetString(107960)) {
			OpenScreen(key, new SliderSettingsPage(), null);
		} else if (key == StringTable.GetString(108014)) {
			OpenScreen(key, new SwitchScreen(), null);
		} else if (key == StringTable.GetString(107531)) {
			OpenScreen(key, new DealerListScreen(), null);
		} else if (key == StringTable.GetString(107576)) {
			OpenScreen(key, new DtcListViewController(), null);
		} else if (key == StringTable.GetString(107571)) {
			OpenScreen(key, new QuickListScreen(), null);
		} else if (key == StringTable.GetString(107558)) {
			OpenScreen(key, new OptionListView(), null);
		} else if (key == StringTable.GetString(107603)) {
			// The setup delegate casts the session to OptionTable and fills its Entries from the
			// current result state.
			OpenScreen(key, new OptionListView(), session => {
				((OptionTable)session).Entries = SettingsManager.Instance.ResultState.Entries;
			});
		} else if (key == StringTable.GetString(107584)) {
			OpenScreen(key, new PerformanceResultsViewController(), null);
		} else if (key == StringTable.GetString(107628)) {
			OpenScreen(key, new DashboardController(), null);
		} else if (key == StringTable.GetString(109415)) {
			// The row must be a LabeledPair here, because its Count is used as the index into
			// Extras.
			OpenScreen(key, new ItemListFragment {
				Data = SettingsManager.Instance.ResultState.Extras[((LabeledPair)item).Count]
			}, null);
		} else if (key == StringTable.GetString(109455)) {
			OpenScreen(key, new PageListScreen(), null);
		} else if (key == StringTable.GetString(109259) || key == StringTable.GetString(109565)) {
			OpenScreen(key, new MainScreen(), null);
		} else if (key == StringTable.GetString(109310)) {
			OpenScreen(key, new ModeSelectFragment(), null);
		} else if (key == StringTable.GetString(108844)) {
			OpenScreen(key, new QuickMenuController(), null);
		} else if (key == StringTable.GetString(108895)) {
			OpenScreen(key, new LandingViewController(), null);
		} else if (key == StringTable.GetString(108881)) {
			OpenScreen(key, new OptionsFragment(), null);
		} else if (key == StringTable.GetString(110356)) {
			OpenScreen(key, new ToggleScreen(), null);
		} else if (key == StringTable.GetString(110373)) {
			OpenScreen(key, new ActionScreen(), null);
		} else if (key == StringTable.GetString(110586)) {
			OpenScreen(key, new DeviceSetupScreen(), null);
		} else if (key == StringTable.GetString(110098)) {
			// When the vehicle needs a choice first, a dialog is shown instead of pushing the
			// product list.
			if (SettingsManager.Instance.CurrentVehicle.RequiresSelection) {
				ShowVehicleMenuDialog();
			} else {
				OpenScreen(key, new ProductListPage(), null);
			}
		} else {
			ShowError(StringTable.GetString(110268));
		}
	}

	/// <summary>
	/// The session is created with the key before the push, so it exists when the new screen
	/// appears. isNavigating is set after the push and stays set until ViewDidAppear.
	/// </summary>
	private void OpenScreen(string key, ViewController controller, Action<BaseService> setup = null) {
		if (isNavigating) return;
		if (key != null) {
			SettingsManager.Instance.CreateSessionWithSetup(key, setup);
		}
		NavigationController.PushViewController(controller, true);
		isNavigating = true;
	}

	/// <summary>
	/// Retry reruns the whole sequence, keeping any pendingVehicleId already set.
	/// </summary>
	private void OnRetryClick(object sender, EventArgs e) {
		StartLoading();
	}

	private void OnSelectVehicleClick(object sender, EventArgs e) {
		VehicleRecognitionController recognitionController = new VehicleRecognitionController();
		recognitionController.VehicleIdSelected += OnVehicleIdSelected;
		NavigationController.PushViewController(recognitionController, true);
	}

	/// <summary>
	/// The button is disabled so cancel takes effect once. The awaited step sees the cancelled
	/// token.
	/// </summary>
	private void OnCancelClick(object sender, EventArgs e) {
		cancellation.Cancel();
		CancelButton.Enabled = false;
	}

	/// <summary>
	/// Back navigation stays blocked and the batch stays open for the whole load. Each stage of
	/// LoadAsync catches its own exceptions and returns, so EndBatch and the unblock run on error
	/// paths as well.
	/// </summary>
	private async Task RunAsync() {
		IsBackBlocked = true;
		SettingsManager.Instance.BeginBatch();
		CancelButton.Enabled = true;
		await LoadAsync();
		SettingsManager.Instance.EndBatch();
		IsBackBlocked = false;
	}

	/// <summary>
	/// Runs in three stages, and any stage that ends in error shows a failure and returns. For
	/// example, PasscodeRequired shows the passcode failure panel and pushes the entry flow; a
	/// successful entry then calls RunAsync again from the start.
	/// </summary>
	private async Task LoadAsync() {
		LoadResult result;

		try {
			if (!SettingsManager.Instance.HasInterface) {
				ShowProgress(StringTable.GetString(87816), false);
				await SettingsManager.Instance.ConnectAsync(AccountId);
			}
		} catch {
			ShowFailure(StringTable.GetString(87880), "", false);
			return;
		}

		try {
			ShowProgress(StringTable.GetString(87956), false);
			result = await SettingsManager.Instance.ReadStatusAsync();
			// Only Ready continues to the next stage. Each other known result shows its own panel,
			// and some also start a follow-up flow or dialog.
			switch (result) {
				case LoadResult.PasscodeSetupRequired:
					ShowPasscodeFailure();
					PasscodeFlow.PushPasscodeSetupFlow(this, AccountId, OnPasscodeFinished);
					return;
				case LoadResult.PasscodeRequired:
					ShowPasscodeFailure();
					PasscodeFlow.PushPasscodeEntryFlow(this, AccountId, OnPasscodeFinished);
					return;
				case LoadResult.DeviceNotConnected:
					ShowConnectionFailure();
					ShowConnectDialog();
					return;
				case LoadResult.DeviceUpdateRequired:
					ShowConnectionFailure();
					ShowUpdateDialog();
					return;
				case LoadResult.AccessDenied:
					ShowFailure(StringTable.GetString(88017), StringTable.GetString(88043), false);
					return;
				case LoadResult.AccessExpired:
					ShowFailure(StringTable.GetString(88017), StringTable.GetString(87637), false);
					return;
				case LoadResult.ServiceUnavailable:
					ShowFailure(StringTable.GetString(87355), StringTable.GetString(87389), false);
					return;
				case LoadResult.Ready:
					break;
				// Results not listed above are treated as a generic failure.
				default:
					ShowFailure(StringTable.GetString(87433), StringTable.GetString(87458), false);
					return;
			}
		} catch (Exception ex) {
			Trace.TraceError(ex.Message);
			ShowFailure(StringTable.GetString(87492), "", false);
			return;
		}

		// In this branch a cancelled token lands in the general handler, so it shows the same
		// failure as any other error.
		if (pendingVehicleId != null) {
			try {
				cancellation = new CancellationTokenSource();
				await SettingsManager.Instance.SelectVehicleAsync(pendingVehicleId, new StatusHandler(OnProgress), cancellation.Token);
				ShowItems();
				screenMode = ScreenMode.LoadItems;
			} catch (Exception ex) {
				Trace.TraceError(ex.Message);
				ShowFailure(StringTable.GetString(87433), StringTable.GetString(87069), false);
			}
		} else {
			try {
				cancellation = new CancellationTokenSource();
				await SettingsManager.Instance.InitializeAsync(new StatusHandler(OnProgress), cancellation.Token);
				ShowItems();
				ShowPermissionNotice();
				screenMode = ScreenMode.LoadItems;
			} catch (OperationCanceledException) {
				ShowFailure(StringTable.GetString(87267), "", false);
			} catch (Exception ex) {
				Trace.TraceError(ex.Message);
				// Passing true shows the Select Vehicle button, which lets the user pick a vehicle
				// and retry with pendingVehicleId.
				ShowFailure(StringTable.GetString(88848), StringTable.GetString(88884), true);
			}
		}
	}

	/// <summary>
	/// Records ShowDetails so a rebuilt view shows this error again instead of reloading.
	/// </summary>
	private void ShowFailure(string title, string detail, bool showSelect = false) {
		ShowErrorPanel(title, detail, showSelect);
		screenMode = ScreenMode.ShowDetails;
	}

	private void ShowConnectionFailure() {
		ShowFailure(StringTable.GetString(102433), StringTable.GetString(102532), false);
	}

	private void ShowPasscodeFailure() {
		ShowFailure(StringTable.GetString(102593), StringTable.GetString(104375), false);
	}

	/// <summary>
	/// Forwards the step's message and cancel flag to the progress panel.
	/// </summary>
	private void OnProgress(string message, int progress, bool cancelable) {
		ShowProgress(message, cancelable);
	}

	/// <summary>
	/// After a failed or abandoned passcode flow, the passcode failure panel stays shown.
	/// </summary>
	private void OnPasscodeFinished(bool success) {
		if (success) {
			TaskExtensions.Forget(RunAsync());
		}
	}

	/// <summary>
	/// The dialog cannot be dismissed by tapping outside it. The negative button does nothing,
	/// leaving the connection failure panel in place.
	/// </summary>
	private void ShowConnectDialog() {
		dialog = new AlertDialog.Builder(Activity)
			.SetTitle(StringTable.GetString(103509))
			.SetMessage(StringTable.GetString(103542))
			.SetCancelable(false)
			.SetPositiveButton(StringTable.GetString(105163), OnConnectDialogConfirm)
			.SetNegativeButton(StringTable.GetString(104730), delegate { })
			.Create();

		dialog.Show();
	}

	private void OnConnectDialogConfirm(object sender, DialogClickEventArgs e) {
		OpenUsbConnect();
	}

	/// <summary>
	/// Works the same way as the connect dialog, and its positive button also opens USB connect.
	/// </summary>
	private void ShowUpdateDialog() {
		dialog = new AlertDialog.Builder(Activity)
			.SetTitle(StringTable.GetString(106159))
			.SetMessage(StringTable.GetString(105573))
			.SetCancelable(false)
			.SetPositiveButton(StringTable.GetString(99324), OnUpdateDialogConfirm)
			.SetNegativeButton(StringTable.GetString(98658), delegate { })
			.Create();

		dialog.Show();
	}

	private void OnUpdateDialogConfirm(object sender, DialogClickEventArgs e) {
		OpenUsbConnect();
	}

	/// <summary>
	/// Both events only pop back to this controller; neither starts a new load here.
	/// </summary>
	private void OpenUsbConnect() {
		UsbConnectFragment usbConnect = new UsbConnectFragment();
		usbConnect.Finished += OnUsbFinished;
		usbConnect.RetryRequested += OnUsbRetryRequested;
		NavigationController.PushViewController(usbConnect, true);
	}

	/// <summary>
	/// Its positive button opens a menu whose selection goes through the same handler as the
	/// recognition screen.
	/// </summary>
	private void ShowVehicleMenuDialog() {
		dialog = new AlertDialog.Builder(Activity)
			.SetTitle(StringTable.GetString(98801))
			.SetMessage(StringTable.GetString(100140))
			.SetCancelable(false)
			.SetPositiveButton(StringTable.GetString(100227), OnVehicleMenuDialogConfirm)
			.SetNegativeButton(StringTable.GetString(100259), delegate { })
			.Create();

		dialog.Show();
	}

	private void OnVehicleMenuDialogConfirm(object sender, DialogClickEventArgs e) {
		MenuListController menuController = new MenuListController();
		menuController.ItemSelected += OnVehicleIdSelected;
		NavigationController.PushViewController(menuController, true);
	}

	/// <summary>
	/// The pending id is set and loading starts in the pop's completion callback, so the load runs
	/// once this controller is on top again.
	/// </summary>
	private void OnVehicleIdSelected(object sender, string vehicleId) {
		NavigationController.PopToViewController(this, true, delegate {
			pendingVehicleId = vehicleId;
			StartLoading();
		});
	}

	/// <summary>
	/// Left and right insets pad the root, and the bottom inset pads only the list, so its last row
	/// can scroll clear of the system bar. No top padding is applied. For example, insets of left
	/// 0, right 48 and bottom 96 give root padding (0,0,48,0) and list bottom padding 96. Returning
	/// Consumed keeps the insets from being passed on to child views.
	/// </summary>
	private WindowInsetsCompat OnApplyWindowInsets(View view, WindowInsetsCompat windowInsets) {
		int types = WindowInsetsCompat.Type.SystemBars() | WindowInsetsCompat.Type.DisplayCutout();
		Insets insets = windowInsets.GetInsets(types);
		RootView.SetPadding(insets.Left, 0, insets.Right, 0);
		ItemList.SetPadding(0, 0, 0, insets.Bottom);
		return WindowInsetsCompat.Consumed;
	}

	private void OnUsbFinished(object sender, EventArgs e) {
		NavigationController.PopToViewController(this, true);
	}

	private void OnUsbRetryRequested(object sender, EventArgs e) {
		NavigationController.PopToViewController(this, true);
	}

	/// <summary>
	/// Which panel ViewDidLoad rebuilds. Idle means nothing has loaded yet.
	/// </summary>
	private enum ScreenMode
	{
		Idle = 0,
		ShowMessage = 1,
		ShowDetails = 2,
		LoadItems = 3
	}
}

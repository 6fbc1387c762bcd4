/*
 * Shows details read from a connected interface as a list, and lets the user rename it, open a USB
 * connect page or open passcode settings. When the screen is pushed with a SelectedName,
 * RefreshAsync connects if needed and checks compatibility. On success it reads diagnostics into
 * the fields and rebuilds the list through UpdateContent. If the interface is not compatible, it
 * starts a passcode entry flow, and an accepted passcode refreshes again. Taps are routed by the
 * tapped item's string Tag. The connection lives in SettingsManager.Instance, is opened on demand
 * by several methods and is closed in DeInit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class InterfaceSettingsScreen : ScreenBase
{
	protected override int LayoutId
	{
		get
		{
			return Resource.Layout.list_screen;
		}
	}

	protected override int ToolbarId
	{
		get
		{
			return Resource.Id.screen_toolbar;
		}
	}

	/// <summary>
	/// The array currently given to the adapter; ListItemSelected indexes it by click position, so
	/// it must stay in step with the adapter.
	/// </summary>
	QuickListItem[] items;
	/// <summary>
	/// Filled by RefreshAsync; mCanChangeName decides whether tapping the name row opens the rename
	/// page.
	/// </summary>
	bool mIsAutotuneCFC, mCanChangeName;
	string mSupplier, mVehicle, mCalibration, mBurnCount, mScramble, mInterfaceName;
	string mInterfaceVersion;

	public string SelectedName
	{
		get
		{
			return mInterfaceName;
		}
		set
		{
			mInterfaceName = value;
		}
	}

	#region IViewController implementation

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(91764);
	}

	public override void DeInit()
	{
		// Connections are opened on demand elsewhere, so disconnect only when one exists.
		if (SettingsManager.Instance.HasInterface) {
			SettingsManager.Instance.Disconnect();
		}

		base.DeInit();
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(ResultList, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		// Null until UpdateContent first runs; if the list was built before the view loaded,
		// reattach it here.
		if (items != null) {
			ResultList.Adapter = new QuickListAdapter(Activity, items);
		}

		ResultList.ItemClick += ListItemSelected;
	}

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);

		// Only on the push, not when returning from a child page, so child pages handle their own
		// refreshes.
		if (IsMovingToParentViewController) {
			if (SelectedName != null) {
				TaskExtensions.Forget(RefreshAsync());
				return;
			}

			SetTitleText(StringTable.GetString(91829));
		}
	}

	#endregion

	#region Update UI methods

	void UpdateContent()
	{
		// May yield null, in which case the name row shows the fallback string instead.
		var interfaceName = MessageParser.StripPrefix(SelectedName);

		var items = new List<QuickListItem>();
		items.Add(new QuickListNameValue(StringTable.GetString(91862), mSupplier, null));
		items.Add(new QuickListNameValue(StringTable.GetString(91144), mVehicle, null));
		items.Add(new QuickListNameValue(StringTable.GetString(91284), mCalibration, null));
		items.Add(new QuickListNameValue(StringTable.GetString(91266), mBurnCount, null));
		items.Add(new QuickListNameValue(StringTable.GetString(93013), mScramble, null));
		// The third argument becomes the row's tag, which ListItemSelected compares against the
		// same string to start renaming.
		items.Add(new QuickListNameValue(StringTable.GetString(93143), interfaceName ?? StringTable.GetString(92465), StringTable.GetString(92517)));
		items.Add(new QuickListNameValue(StringTable.GetString(92561), mInterfaceVersion ?? StringTable.GetString(92465), null));
		items.Add(new QuickListSpacer());
		items.Add(new QuickListText(StringTable.GetString(92228), StringTable.GetString(92259)));

		// This extra row appears only for a control-message name when autotune is off.
		if (MessageParser.IsControlMessage(SelectedName)) {
			if (mIsAutotuneCFC == false) {
				items.Add(new QuickListText(StringTable.GetString(94084), StringTable.GetString(93708)));
			}
		}

		this.items = items.ToArray();
		ResultList.Adapter = new QuickListAdapter(Activity, this.items);
	}

	async Task RefreshAsync()
	{
		// Back navigation stays blocked while this runs; the catch below swallows errors, so
		// EndBatch and unblocking still run after a failed step.
		IsBackBlocked = true;
		ClearStatus();
		SettingsManager.Instance.BeginBatch();

		try {
			if (!SettingsManager.Instance.HasInterface) {
				await SettingsManager.Instance.ConnectAsync(SelectedName);
			}

			if (await SettingsManager.Instance.IsCompatibleAsync()) {
				var settings = await SettingsManager.Instance.ReadDiagnosticsAsync();
				mIsAutotuneCFC = settings.Enabled;
				mSupplier = settings.Address;
				mVehicle = settings.Username;
				// A null Password is shown as a fallback string rather than left empty.
				mCalibration = settings.Password ?? StringTable.GetString(93792);
				mBurnCount = settings.Token;
				mScramble = settings.Endpoint;
				mInterfaceVersion = settings.Label;
				// Renaming needs both a control-message name and the Verbose flag.
				mCanChangeName = MessageParser.IsControlMessage(SelectedName) && settings.Verbose;

				UpdateContent();
				ResetLoadingView();
			}
			else {
				SetTitleText(StringTable.GetString(93868));
				// OnPasscodeEntered refreshes again only if the passcode is accepted.
				PasscodeFlow.PushPasscodeEntryFlow(this, SelectedName, OnPasscodeEntered);
			}
		}
		catch (Exception ex) {
			SetTitleText(ex.Message);
		}

		SettingsManager.Instance.EndBatch();
		IsBackBlocked = false;
	}

	#endregion

	#region List views events

	void ListItemSelected(object sender, AdapterView.ItemClickEventArgs e)
	{
		// The Tag is cast to string and compared by value with the table strings below.
		var item = (string)items[e.Position].Tag;

		if (item == StringTable.GetString(92517)) {
			// When renaming is not allowed, the tap is ignored.
			if (mCanChangeName) {
				var vc = new CodeEntryFragment { PageKey = SelectedName };
				vc.DeviceSelected += OnInterfaceNameChanged;
				NavigationController.PushViewController(vc, true);
			}
		}
		else if (item == StringTable.GetString(93774)) {
			TaskExtensions.Forget(ShowUsbConnectAsync());
		}
		else if (item == StringTable.GetString(93814)) {
			TaskExtensions.Forget(ShowPasscodeSettingsAsync());
		}
	}

	/// <summary>
	/// The rename is saved and SelectedName replaced first, so the immediate redraw and the refresh
	/// both use the new name.
	/// </summary>
	void OnInterfaceNameChanged(object sender, string seid)
	{
		SettingsManager.Instance.Settings.ChangeInterfaceName(SelectedName, seid);
		SettingsManager.Instance.Settings.Save();
		SelectedName = seid;
		UpdateContent();
		TaskExtensions.Forget(RefreshAsync());
	}

	async Task ShowUsbConnectAsync()
	{
		IsBackBlocked = true;

		try {
			if (!SettingsManager.Instance.HasInterface) {
				// ConnectInterfaceAsync shows a loading view and lets connection errors reach the
				// catch below.
				await ConnectInterfaceAsync();
			}

			var fragment = new UsbConnectFragment();
			fragment.Finished += OnUsbConnectFinished;
			fragment.RetryRequested += OnUsbConnectRetry;
			NavigationController.PushViewController(fragment, true);
		}
		catch (Exception ex) {
			ShowMessage(ex.Message);
		}

		IsBackBlocked = false;
	}

	void OnUsbConnectFinished(object sender, EventArgs e)
	{
		CloseUsbConnect(true);
	}

	void OnUsbConnectRetry(object sender, EventArgs e)
	{
		CloseUsbConnect(false);
	}

	/// <summary>
	/// Finished passes true and retry passes false; only an accepted result refreshes after
	/// returning here.
	/// </summary>
	void CloseUsbConnect(bool accepted)
	{
		UpdateSavedStatus();

		// If no name survives UpdateSavedStatus, leave this screen for the one before it.
		if (SelectedName == null) {
			var previousVC = NavigationController.GetPreviousViewController(this);
			NavigationController.PopToViewController(previousVC, true);
			return;
		}

		NavigationController.PopToViewController(this, true, () => {
			if (accepted) {
				TaskExtensions.Forget(RefreshAsync());
			}
		});
	}

	void UpdateSavedStatus()
	{
		// SingleOrDefault yields null when no status name is listed and throws if more than one
		// matches.
		if (MessageParser.IsStatusMessage(SelectedName)) {
			IEnumerable<string> names = SettingsManager.Instance.ListConnectionItems();
			SelectedName = names.SingleOrDefault((i) => MessageParser.IsStatusMessage(i));
		}
	}

	async Task ShowPasscodeSettingsAsync()
	{
		IsBackBlocked = true;

		try {
			if (!SettingsManager.Instance.HasInterface) {
				await ConnectInterfaceAsync();
			}

			// The link state is read before the page opens and decides how ShowPage presents it.
			var linkActive = SettingsManager.Instance.IsLinkActive();
			var screen = new PasscodeSettingsScreen(SelectedName, NavigationController);
			screen.SetupCompleted += OnPasscodeSetupCompleted;
			screen.PasscodeChanged += OnPasscodeChanged;
			screen.ShowPage(linkActive);
		}
		catch (Exception ex) {
			ShowMessage(ex.Message);
		}

		IsBackBlocked = false;
	}

	void OnPasscodeSetupCompleted(object sender, EventArgs e)
	{
		NavigationController.PopToViewController(this, true);
	}

	void OnPasscodeChanged(object sender, EventArgs e)
	{
		NavigationController.PopToViewController(this, true);
	}

	/// <summary>
	/// The finally hides the loading view even when connecting throws, while the exception still
	/// reaches the caller.
	/// </summary>
	async Task ConnectInterfaceAsync()
	{
		ShowLoading();

		try {
			await SettingsManager.Instance.ConnectAsync(SelectedName);
		}
		finally {
			HideHud();
		}
	}

	void OnPasscodeEntered(bool accepted)
	{
		// A rejected passcode leaves the screen as it is.
		if (accepted) {
			TaskExtensions.Forget(RefreshAsync());
		}
	}

	#endregion
}

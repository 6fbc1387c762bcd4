/*
 * Presents a settings list whose two switches write straight into the shared settings object and
 * save it on each toggle, followed by rows that connect, select a device, show details or reset.
 * Selecting a device runs an asynchronous connect that reads the device status and, on success,
 * opens a session and pushes a polling screen. Each time this page appears, any session or
 * interface still open is released, so every connect starts without one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using DrareTo;
using DrareTo.Droid;


class SettingsPage: BluetoothDeviceActivity
{
	private QuickListItem[] items;

	protected override int LayoutId { get { return Resource.Layout.main_list_view; } }
	protected override int ToolbarId { get { return Resource.Id.toolbar; } }

	[EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)]
	private ListView list { get; set; }

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(91238);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(list, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
		LoadListItems();
		list.ItemClick += HandleItemClick;
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		// The session is released before the interface is disconnected. Both checks make this a
		// no-op when nothing is open.
		if(SettingsManager.Instance.HasSession) {
			SettingsManager.Instance.ReleaseSession();
		}

		if(SettingsManager.Instance.HasInterface) {
			SettingsManager.Instance.Disconnect();
		}
	}

	private void LoadListItems()
	{
		// Switches start from the saved values. The rows become the array that HandleItemClick
		// indexes, and no header or footer is added, so click positions map one to one onto it.
		Settings settings = SettingsManager.Instance.Settings;
		List<QuickListItem> items = new List<QuickListItem>();
		items.Add(new QuickListSwitch(StringTable.GetString(93004), settings.UseResourceUpdates, UseResourceUpdatesSwitchChanged, null));
		items.Add(new QuickListSwitch(StringTable.GetString(93095), settings.ForceRomDumps, ForceRomDumpsSwitchChanged, null));
		items.Add(new QuickListSpacer());
		items.Add(new QuickListText(StringTable.GetString(93138), StringTable.GetString(93178)));
		items.Add(new QuickListText(StringTable.GetString(92731), StringTable.GetString(92790)));
		items.Add(new QuickListText(StringTable.GetString(92844), StringTable.GetString(92832)));
		items.Add(new QuickListSpacer());
		items.Add(new QuickListText(StringTable.GetString(92885), StringTable.GetString(92923)) { Color = Color.Red });

		this.items = items.ToArray();
		list.Adapter = new QuickListAdapter(Activity, this.items);
	}

	private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		QuickListItem item = items[e.Position];
		string tag = item.Tag as string;
		if(tag == StringTable.GetString(92443)) {
			NavigationController.PushViewController(new ConnectScreen(), true);
		}
		else if(tag == StringTable.GetString(92419)) {
			SelectDevice();
		}
		else if(tag == StringTable.GetString(92461)) {
			ShowDetails();
		}
		else if(tag == StringTable.GetString(92535)) {
			ResetSettings();
			NavigationController.PopViewController(true);
		}
	}

	private void UseResourceUpdatesSwitchChanged(object sender, bool e)
	{
		// AppHost.IsEnabled and the stored flag are set together so they agree, then saved at
		// once. ResetSettings keeps the same pairing.
		AppHost.IsEnabled = e;
		SettingsManager.Instance.Settings.UseResourceUpdates = e;
		SettingsManager.Instance.Settings.Save();
	}

	private void ForceRomDumpsSwitchChanged(object sender, bool e)
	{
		SettingsManager.Instance.Settings.ForceRomDumps = e;
		SettingsManager.Instance.Settings.Save();
	}

	private void SelectDevice()
	{
		BeginDeviceSelection(new DeviceSelectedHandler(OnDeviceSelected));
	}

	private async Task ConnectToDeviceAsync(string deviceName)
	{
		// Back navigation is blocked and a loading HUD is shown while the batch runs. The closing
		// steps after the catch run on both success and failure, since every Exception is caught.
		IsBackBlocked = true;
		ShowLoading();
		SettingsManager.Instance.BeginBatch();
		try {
			await SettingsManager.Instance.ConnectAsync(deviceName);
			LoadResult result = await SettingsManager.Instance.ReadStatusAsync();
			if(result != LoadResult.Success) {
				// A status other than success becomes an exception whose message ends with the
				// numeric result code. It then takes the same catch path, which disconnects and
				// shows the message.
				throw new Exception(StringTable.GetString(92582) + (int)result);
			}
			SettingsManager.Instance.CreateSession(StringTable.GetString(144235));
			NavigationController.PushViewController(new PollingScreen(), true);
		}
		catch(Exception ex) {
			if(SettingsManager.Instance.HasInterface) {
				SettingsManager.Instance.Disconnect();
			}
			ShowMessage(ex.Message);
		}
		SettingsManager.Instance.EndBatch();
		HideHud();
		IsBackBlocked = false;
	}

	private void ShowDetails()
	{
		NavigationController.PushViewController(new DetailPage(), true);
	}

	private void ResetSettings()
	{
		Settings settings = SettingsManager.Instance.Settings;
		// Resetting turns resource updates back on and turns both other flags off, then saves. The
		// caller pops this page afterwards.
		AppHost.IsEnabled = true;
		settings.UseResourceUpdates = AppHost.IsEnabled;
		settings.ForceRomDumps = false;
		settings.TesterMode = false;
		settings.Save();
	}

	private void OnDeviceSelected(string deviceName)
	{
		// A null name means no device was chosen, and only a message is shown. Otherwise the
		// connect runs without being awaited.
		if(deviceName != null) {
			TaskExtensions.Forget(ConnectToDeviceAsync(deviceName));
			return;
		}
		ShowMessage(StringTable.GetString(92555));
	}
}

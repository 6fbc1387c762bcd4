/*
 * Shows the name and address of one Bluetooth LE device in a two-row list and lets the user remove
 * it from the connector's known devices. After removal the screen pops itself off the navigation
 * stack. SelectedDevice has to be assigned before the view loads, because LoadMenu reads it once
 * and the rows are not refreshed later.
 */
using System;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class DeviceDetailController : HudViewControllerBase
{
	private QuickListItem[] _menuItems;
	private View _overlayLl;
	private ListView _menuListView;
	private Button _cancelBtn;
	private BleDevice _selectedDevice;

	protected override int LayoutId => Resource.Layout.device_detail_controller_screen;
	protected override int ToolbarId => Resource.Id.screen_toolbar;

	[Bind(Resource.Id.content_view)]
	private View OverlayLl
	{
		get { return _overlayLl; }
		set { _overlayLl = value; }
	}

	[Bind(Resource.Id.item_list)]
	private ListView MenuListView
	{
		get { return _menuListView; }
		set { _menuListView = value; }
	}

	[Bind(Resource.Id.remove_device_button)]
	private Button CancelBtn
	{
		get { return _cancelBtn; }
		set { _cancelBtn = value; }
	}

	private DeviceConnector Connector
	{
		// The shared transport is cast on every read, so if it is not a DeviceConnector, the cast
		// throws an InvalidCastException at the first use.
		get { return (DeviceConnector)SettingsManager.Instance.Transport; }
	}

	public BleDevice SelectedDevice
	{
		get { return _selectedDevice; }
		set { _selectedDevice = value; }
	}

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(86189);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(_overlayLl, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		// LoadMenu dereferences SelectedDevice, so a null device throws here rather than showing
		// empty rows.
		LoadMenu();

		_cancelBtn.Click += CancelButtonOnClick;
	}

	private void LoadMenu()
	{
		_menuItems = new QuickListItem[]{
			new QuickListNameValue(StringTable.GetString(86255), SelectedDevice.Name, null),
			new QuickListNameValue(StringTable.GetString(87837), SelectedDevice.Address, null)
		};

		// The adapter gets a fixed array of two name/value rows, and none of the rows has a click
		// action.
		_menuListView.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, _menuItems);
	}

	private void CancelButtonOnClick(object sender, EventArgs e)
	{
		// The device is removed first, and only then is the screen popped with animation.
		Connector.RemoveKnownDevice(SelectedDevice);
		NavigationController.PopViewController(true);
	}
}

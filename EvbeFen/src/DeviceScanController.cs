/*
 * Lists Bluetooth LE devices as a scan reports them, and adds the device the user taps to the
 * connector's known devices before popping back. Scanning starts only when the screen is pushed
 * onto its parent and stops only when it is removed from it. As a result, a scan keeps running
 * while another screen covers this one. Each scan callback appends to BtDevices and rebuilds the
 * entire list from it. This keeps _menuItems in the same order as BtDevices.
 */
using System.Collections.Generic;
using System.Linq;
using AndroidX.Core.View;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class DeviceScanController : HudViewControllerBase
{
	private QuickListItem[] _menuItems;
	private View _overlayLl;
	private ListView _menuListView;


	protected override int LayoutId => Resource.Layout.device_scan_controller_screen;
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

	private DeviceConnector Connector
	{
		get { return (DeviceConnector)SettingsManager.Instance.Transport; }
	}

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(87829);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetWindowInsetsListener(_overlayLl, (v, w) =>
		{
			// The horizontal system-bar and cutout insets pad the container. The bottom inset pads
			// only the list, so its last row can scroll clear of the navigation bar.
			var insets = w.GetInsets(WindowInsetsCompat.Type.SystemBars() | WindowInsetsCompat.Type.DisplayCutout());
			_overlayLl.SetPadding(insets.Left, 0, insets.Right, 0);
			_menuListView.SetPadding(0, 0, 0, insets.Bottom);
			// Returning Consumed keeps child views from applying the same insets again.
			return WindowInsetsCompat.Consumed;
		});
		BtDeviceScanMenu();

		_menuListView.ItemClick += BtDeviceListViewItemOnClick;
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);

		if (IsMovingToParentViewController)
		{
			Connector.StartScan(StartBtScanCallback);
		}
	}

	public override void ViewDidDisappear(bool animated)
	{
		if (IsMovingFromParentViewController)
		{
			Connector.StopScan();
		}
		base.ViewDidDisappear(animated);
	}

	private void BtDeviceScanMenu()
	{
		// Each row's Tag carries its device so the click handler can recover it. Before the first
		// callback this builds an empty list.
		var deviceMenu = BtDevices.Select(p => new QuickListText(p.Name, p)).ToArray();
		_menuItems = deviceMenu;
		_menuListView.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, _menuItems);
	}

	private void BtDeviceListViewItemOnClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// The tapped position indexes _menuItems directly, because the adapter was built from that
		// same array.
		var bleDevice = (BleDevice)_menuItems[e.Position].Tag;

		Connector.AddKnownDevice(bleDevice);
		NavigationController.PopViewController(true);
	}

	private void StartBtScanCallback(BleDevice btDevice)
	{
		// Every report is appended without a check, so a device reported twice gets two rows.
		BtDevices.Add(btDevice);
		BtDeviceScanMenu();
	}

	private readonly List<BleDevice> BtDevices = new List<BleDevice>();
}

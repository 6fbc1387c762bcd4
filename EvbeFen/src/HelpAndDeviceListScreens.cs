/*
 * Two screens built on HudViewControllerBase. HelpScreen shows content and a button that launches
 * an activity by intent action. DeviceListScreen lists known BLE devices from the transport's
 * DeviceConnector on API 29 and up, and shows a message instead on older versions. Its scan menu
 * item starts a chain: RequestScan checks or requests permissions, PermissionsResultReceived
 * resumes after the system prompt, and EnsureBluetoothEnabled either opens DeviceScanController or
 * asks for Bluetooth to be turned on. ActivityResultReceived picks the flow up again once
 * Bluetooth is enabled. Static request codes, allocated once, tell these callbacks apart.
 */
using System;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

internal class HelpScreen : HudViewControllerBase
{
	/// <summary>
	/// Backing fields for the bound view properties below; they stay null until the Bind attributes
	/// fill them.
	/// </summary>
	private Android.Views.View contentView;
	private Android.Widget.Button actionButton;

	protected override int LayoutId => Resource.Layout.help_screen;

	protected override int ToolbarId => Resource.Id.screen_toolbar;

	[Bind(Resource.Id.content_view)]
	private Android.Views.View ContentView
	{
		get
		{
			return contentView;
		}
		set
		{
			contentView = value;
		}
	}

	[Bind(Resource.Id.action_button)]
	private Android.Widget.Button ActionButton
	{
		get
		{
			return actionButton;
		}
		set
		{
			actionButton = value;
		}
	}

	public override void Init()
	{
		base.Init();
		// The title is set in Init, before ViewDidLoad, so it is in place before the view appears.
		Title = StringTable.GetString(93799);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		// Pads the content view by the system insets so it is not drawn under the top and bottom
		// bars.
		InsetsExtensions.SetInsetsPadding(this.ContentView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
		((Android.Views.View)this.ActionButton).Click += new EventHandler(this.OnActionButtonClick);
	}

	/// <summary>
	/// Builds an intent from a string-table action. If no installed activity handles it, the
	/// ActivityNotFoundException is caught and a message is shown instead of crashing.
	/// </summary>
	private void OnActionButtonClick(object sender, EventArgs e)
	{
		Intent intent = new Intent(StringTable.GetString(93460));
		try
		{
			StartActivity(intent);
		}
		catch (ActivityNotFoundException)
		{
			ShowMessage(StringTable.GetString(93488));
		}
	}
}
internal class DeviceListScreen : HudViewControllerBase
{
	/// <summary>
	/// One shared instance whose methods back static delegate fields. Each use site checks its
	/// field for null and fills it on first use, so later calls reuse the same delegate.
	/// </summary>
	[Serializable]
	private sealed class DelegateCache
	{
		public static readonly DeviceListScreen.DelegateCache Instance = new DeviceListScreen.DelegateCache();

		public static Func<Android.Content.PM.Permission, bool> ScanPermissionCheck;

		public static Func<Android.Content.PM.Permission, bool> LocationPermissionCheck;

		public static Func<EvbeFen.Android.BleDevice, EvbeFen.Android.QuickListText> DeviceToListText;

		public static EventHandler<DialogClickEventArgs> DialogClickHandler;

		/// <summary>
		/// Used with Enumerable.All over grantResults, so any single denial fails the whole
		/// request. An empty grantResults array passes All.
		/// </summary>
		internal bool IsScanPermissionGranted(Android.Content.PM.Permission permission)
		{
			return permission == Android.Content.PM.Permission.Granted;
		}

		internal bool IsLocationPermissionGranted(Android.Content.PM.Permission permission)
		{
			return permission == Android.Content.PM.Permission.Granted;
		}

		/// <summary>
		/// Pairs the device's Name as display text with the device itself as the item's Tag, which
		/// OnDeviceClicked casts back.
		/// </summary>
		internal EvbeFen.Android.QuickListText ToListText(EvbeFen.Android.BleDevice device)
		{
			return new EvbeFen.Android.QuickListText(device.Name, device);
		}

		/// <summary>
		/// Does nothing on purpose; the negative button only dismisses the dialog.
		/// </summary>
		internal void IgnoreDialogClick(object sender, DialogClickEventArgs e)
		{
		}
	}

	/// <summary>
	/// This field initializer runs before the static constructor body, so this code is allocated
	/// before the scan and location codes. All three stay distinct for the life of the process.
	/// </summary>
	private static readonly int EnableBluetoothRequestCode = EvbeFen.Android.Viewtiful.ViewController.AllocateRequestCode();

	private static readonly int ScanPermissionRequestCode;

	private static readonly int LocationPermissionRequestCode;

	/// <summary>
	/// Kept in the same order as the adapter, so a clicked position indexes straight into this
	/// array.
	/// </summary>
	private EvbeFen.Android.QuickListItem[] listItems;
	private Android.Widget.ListView deviceListView;
	private Android.Widget.TextView emptyTextView;

	protected override int LayoutId => Resource.Layout.list_screen;

	protected override int ToolbarId => Resource.Id.screen_toolbar;

	protected override int OptionsMenuId => Resource.Menu.device_scan_menu;

	[Bind(Resource.Id.item_list)]
	private Android.Widget.ListView DeviceListView
	{
		get
		{
			return deviceListView;
		}
		set
		{
			deviceListView = value;
		}
	}

	[Bind(Resource.Id.empty_text_view_2)]
	private Android.Widget.TextView EmptyTextView
	{
		get
		{
			return emptyTextView;
		}
		set
		{
			emptyTextView = value;
		}
	}

	/// <summary>
	/// A plain cast, so it throws InvalidCastException if the current transport is not a
	/// DeviceConnector.
	/// </summary>
	private DeviceConnector Connector => (DeviceConnector)(object)SettingsManager.Instance.Transport;

	/// <summary>
	/// True from API level 29. Below that the list stays hidden and PrepareOptionsMenu hides the
	/// scan item.
	/// </summary>
	private bool SupportsDeviceList => (int)Build.VERSION.SdkInt >= 29;

	static DeviceListScreen()
	{
		ScanPermissionRequestCode = EvbeFen.Android.Viewtiful.ViewController.AllocateRequestCode();
		LocationPermissionRequestCode = EvbeFen.Android.Viewtiful.ViewController.AllocateRequestCode();
	}

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(93510);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(this.DeviceListView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
		// The click handler is attached only when the list is shown. On older versions the list is
		// made Invisible, which keeps its layout space, and the message is shown instead.
		if (this.SupportsDeviceList)
		{
			this.LoadDevices();
			((AdapterView)this.DeviceListView).ItemClick += this.OnDeviceClicked;
			return;
		}
		this.EmptyTextView.Text = StringTable.GetString(93543);
		((Android.Views.View)this.EmptyTextView).Visibility = ViewStates.Visible;
		((Android.Views.View)this.DeviceListView).Visibility = ViewStates.Invisible;
	}

	protected override void ActivityResultReceived(int requestCode, Android.App.Result resultCode, Intent data)
	{
		// Only an OK result for the enable-Bluetooth request continues to the scanner. A cancel or
		// any other code is silently ignored.
		if (requestCode == EnableBluetoothRequestCode && resultCode == Android.App.Result.Ok)
		{
			this.OnBluetoothEnabled();
		}
	}

	/// <summary>
	/// Both branches go on to EnsureBluetoothEnabled when every result is granted. They differ only
	/// in which denial message is shown.
	/// </summary>
	protected override void PermissionsResultReceived(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
	{
		if (requestCode == ScanPermissionRequestCode)
		{
			Android.Content.PM.Permission[] permission = grantResults;
			Func<Android.Content.PM.Permission, bool> func = DeviceListScreen.DelegateCache.ScanPermissionCheck;
			if ((object)func == null)
			{
				func = (DeviceListScreen.DelegateCache.ScanPermissionCheck = new Func<Android.Content.PM.Permission, bool>(DeviceListScreen.DelegateCache.Instance.IsScanPermissionGranted));
			}
			if (permission.All(func))
			{
				this.EnsureBluetoothEnabled();
				return;
			}
			ShowMessage(StringTable.GetString(93231));
		}
		else if (requestCode == LocationPermissionRequestCode)
		{
			Android.Content.PM.Permission[] permission2 = grantResults;
			Func<Android.Content.PM.Permission, bool> func2 = DeviceListScreen.DelegateCache.LocationPermissionCheck;
			if ((object)func2 == null)
			{
				func2 = (DeviceListScreen.DelegateCache.LocationPermissionCheck = new Func<Android.Content.PM.Permission, bool>(DeviceListScreen.DelegateCache.Instance.IsLocationPermissionGranted));
			}
			if (permission2.All(func2))
			{
				this.EnsureBluetoothEnabled();
				return;
			}
			ShowMessage(StringTable.GetString(93319));
		}
	}

	public override bool PrepareOptionsMenu(IMenu menu)
	{
		// Hiding the item below API 29 keeps RequestScan unreachable from the menu on those
		// versions.
		menu.FindItem(Resource.Id.menu_scan).SetVisible(this.SupportsDeviceList);
		return true;
	}

	public override bool OptionsItemSelected(IMenuItem item)
	{
		int itemId = item.ItemId;
		if (itemId != Resource.Id.menu_scan)
		{
			return base.OptionsItemSelected(item);
		}
		this.RequestScan();
		return true;
	}

	/// <summary>
	/// Rebuilds listItems and a new adapter on each call. For example, three known devices give
	/// three items and a Gone empty view. Zero devices make the empty view visible with a message.
	/// </summary>
	private void LoadDevices()
	{
		DeviceListScreen screen = this;
		EvbeFen.Android.BleDevice[] array = this.Connector.GetKnownDevices();
		Func<EvbeFen.Android.BleDevice, EvbeFen.Android.QuickListText> func = DeviceListScreen.DelegateCache.DeviceToListText;
		if ((object)func == null)
		{
			func = (DeviceListScreen.DelegateCache.DeviceToListText = new Func<EvbeFen.Android.BleDevice, EvbeFen.Android.QuickListText>(DeviceListScreen.DelegateCache.Instance.ToListText));
		}
		EvbeFen.Android.QuickListItem[] array2 = array.Select(func).ToArray();
		screen.listItems = array2;
		this.DeviceListView.Adapter = new EvbeFen.Android.QuickListAdapter((Context)Activity, this.listItems);
		if ((array2.Length != 0) ? true : false)
		{
			((Android.Views.View)this.EmptyTextView).Visibility = ViewStates.Gone;
		}
		else
		{
			((Android.Views.View)this.EmptyTextView).Visibility = ViewStates.Visible;
			this.EmptyTextView.Text = StringTable.GetString(93438);
		}
	}

	private void RequestScan()
	{
        bool flag = false, flag2 = false;
        System.Collections.Generic.List<string> list;
        // Below API 31, one permission is checked. If it is missing, a dialog explains the request
        // first, and only its positive button asks the system, through
        // OnRequestLocationPermission.
        if ((int)Build.VERSION.SdkInt < 31)
        {
            if (CheckSelfPermission(StringTable.GetString(86619)) == Android.Content.PM.Permission.Granted)
            {
                EnsureBluetoothEnabled();
                return;
            }
            AlertDialog.Builder builder = new AlertDialog.Builder((Context)Activity);
            AlertDialog.Builder dialog = builder.SetMessage(StringTable.GetString(86632)).SetPositiveButton(StringTable.GetString(86437), OnRequestLocationPermission);
            string negativeText = StringTable.GetString(86488);
            EventHandler<DialogClickEventArgs> clickListener = DeviceListScreen.DelegateCache.DialogClickHandler;
            if ((object)clickListener == null)
            {
                clickListener = new EventHandler<DialogClickEventArgs>(DeviceListScreen.DelegateCache.Instance.IgnoreDialogClick);
                DeviceListScreen.DelegateCache.DialogClickHandler = clickListener;
            }
            dialog.SetNegativeButton(negativeText, clickListener).Create().Show();
        }
        else
        {
            // From API 31, two permissions are checked separately. flag2 tracks 87027 and flag
            // tracks 86589.
            if ((CheckSelfPermission(StringTable.GetString(87027))) == Android.Content.PM.Permission.Granted)
                flag2 = true;

            if ((CheckSelfPermission(StringTable.GetString(86589))) == Android.Content.PM.Permission.Granted)
                flag = true;

            if (flag && flag2)
            {
                EnsureBluetoothEnabled();
            }
            else
            {
                // Only missing permissions are requested. For example, if 87027 is granted and
                // 86589 is not, the array holds just 86589. The answer arrives in
                // PermissionsResultReceived under ScanPermissionRequestCode.
                list = new();
                if (!flag)
                    list.Add(StringTable.GetString(86589));

                if (!flag2)
                    list.Add(StringTable.GetString(87027));

                RequestPermissions(list.ToArray(), ScanPermissionRequestCode);
            }
        }
    }

	private void EnsureBluetoothEnabled()
	{
		// A null manager or null adapter means no usable Bluetooth on the device, so a message is
		// shown and the flow stops.
		BluetoothManager manager = (BluetoothManager)ApplicationContext.GetSystemService(StringTable.GetString(86481));
		BluetoothAdapter adapter = (manager != null) ? manager.Adapter : null;
		if (adapter == null)
		{
			ShowMessage(StringTable.GetString(86498));
		}
		else if (adapter.IsEnabled)
		{
			OpenScanner();
		}
		else
		{
			RequestEnableBluetooth();
		}
	}

	private void RequestEnableBluetooth()
	{
		try
		{
			// The user's answer comes back through ActivityResultReceived with
			// EnableBluetoothRequestCode. A missing handler activity is reported by message
			// instead.
			StartActivityForResult(new Intent(StringTable.GetString(86048)), EnableBluetoothRequestCode);
		}
		catch (ActivityNotFoundException)
		{
            ShowMessage(StringTable.GetString(86128));
        }
	}

	private void OnBluetoothEnabled()
	{
		OpenScanner();
	}

	private void OpenScanner()
	{
		NavigationController.PushViewController(new DeviceScanController(), animated: true);
	}

	private void OnDeviceClicked(object sender, AdapterView.ItemClickEventArgs e)
	{
		DeviceDetailController detailController = null;
		// Relies on listItems matching the adapter positions set in LoadDevices. The Tag holds the
		// BleDevice stored by ToListText.
		EvbeFen.Android.BleDevice bleDevice = (EvbeFen.Android.BleDevice)(object)this.listItems[e.Position].Tag;
		detailController = new DeviceDetailController
		{
			SelectedDevice = bleDevice
		};
		NavigationController.PushViewController(detailController, animated: true);
	}

	private void OnRequestLocationPermission(object sender, DialogClickEventArgs e)
	{
		// Sends the request under LocationPermissionRequestCode, so the result is handled by the
		// second branch of PermissionsResultReceived.
		RequestPermissions(new string[] { StringTable.GetString(86168) }, LocationPermissionRequestCode);
	}

}

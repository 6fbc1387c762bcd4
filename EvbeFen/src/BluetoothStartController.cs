/*
 * Drives a Bluetooth setup flow across four navigation screens. BluetoothStartController checks
 * that an adapter exists, that the scan permission is granted where required, and that Bluetooth
 * is on, asking the system to enable it if not; it then pushes SetupController or
 * DeviceListController depending on PermissionState. SetupController opens the system Bluetooth
 * settings and, when the activity restarts and the shared transport lists at least one name,
 * replaces the stack with ScanPromptController. DeviceListController scans through the shared
 * SettingsManager transport, lists found devices, and on a pick registers the device and likewise
 * replaces the stack with ScanPromptController, whose continue button, like the cancel buttons,
 * calls InitializeNavigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

internal class BluetoothStartController : NavigationActivity
{
    /// <summary>
    /// Set while the system enable-Bluetooth request is outstanding, so repeated Connect taps don't
    /// launch it twice; cleared when its result arrives or when launching fails.
    /// </summary>
    private bool isRequestingEnable;
    /// <summary>
    /// Static, so it is allocated once and shared by all instances; ActivityResultReceived compares
    /// against it to tell its own result from other requests.
    /// </summary>
    private static int enableBluetoothRequestCode = EvbeFen.Android.Viewtiful.ViewController.AllocateRequestCode();
    private Android.Views.View layoutRoot;
    private Android.Widget.Button connectButton;
    private Android.Widget.Button cancelButton;
    /// <summary>
    /// Chooses the screen that follows once Bluetooth is on: "bt4" leads to SetupController, the
    /// other accepted value leads to DeviceListController and also turns on the scan-permission
    /// check; any other value, null included, makes ShowDeviceController throw.
    /// </summary>
    private string permissionState;
    protected override int LayoutId
    {
        get { return Resource.Layout.bluetooth_start_controller_screen; }
    }
    protected override int ToolbarId
    {
        get { return Resource.Id.screen_toolbar; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private Android.Views.View LayoutRoot
    {
        get { return layoutRoot; }
        set { layoutRoot = value; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.continue_button)]
    private Android.Widget.Button ConnectButton
    {
        get { return connectButton; }
        set { connectButton = value; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.cancel_button)]
    private Android.Widget.Button CancelButton
    {
        get { return cancelButton; }
        set { cancelButton = value; }
    }
    public string PermissionState
    {
        get { return permissionState; }
        set { permissionState = value; }
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        CancelButton.Click += this.OnCancelClick;
        ConnectButton.Click += this.OnConnectClick;
        InsetsExtensions.SetInsetsPadding(LayoutRoot, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
    }

    protected override void ActivityResultReceived(int requestCode, Android.App.Result resultCode, Android.Content.Intent? data)
    {
        // Results for other request codes go to the base class untouched.
        if (requestCode == enableBluetoothRequestCode) 
        {
            // Cleared first, whatever the outcome, so a later Connect tap can ask again.
            isRequestingEnable = false;

            var adapter = default(Android.Bluetooth.BluetoothAdapter);
            // A cancelled request leaves adapter null, so the user stays on this screen; even on
            // Ok the adapter is re-read and must report enabled before moving on.
            if (resultCode == Android.App.Result.Ok) {
                adapter = this.GetBluetoothAdapter();
            }

            if ((adapter != null) && adapter.IsEnabled)
            {
                this.OnBluetoothEnabled();
            }
        }
        else
        {
            base.ActivityResultReceived(requestCode, resultCode, data);
        }
    }

    private void OnConnectClick(object? sender, EventArgs e)
    {
        var adapter = this.GetBluetoothAdapter();
        // A missing manager or adapter is treated as the device having no Bluetooth.
        if (adapter == null)
        {
            this.ShowMessage("Bluetooth" + " " + "not available on this device");
            return;
        }

        // The scan permission is checked only on the DeviceListController path and only on Android
        // 12 (API S) and later, where BLUETOOTH_SCAN is a runtime permission; the "bt4" path skips
        // it.
        if ((this.PermissionState == "horiba") && (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S))
        {
            if (CheckSelfPermission(Android.Manifest.Permission.BluetoothScan) != Android.Content.PM.Permission.Granted)
            {
                this.ShowAlert(Android.Manifest.Permission.BluetoothScan, "Bluetooth scanning permission is required");
                return;
            }
        }

        // Already on: go straight to the next screen; otherwise ask the system to turn it on and
        // continue in ActivityResultReceived.
        if (adapter.IsEnabled)
        {
            this.ShowDeviceController();
            return;
        }

        this.RequestEnableBluetooth();
    }

    private void OnCancelClick(object? sender, EventArgs e) 
    {
        this.InitializeNavigation();
    }

    private void RequestEnableBluetooth()
    {
        if (this.isRequestingEnable)
        {
            return;
        }

        this.isRequestingEnable = true;

        var intent = new Android.Content.Intent(Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
        try
        {
            this.StartActivityForResult(intent, enableBluetoothRequestCode);
        }
        catch (Android.Content.ActivityNotFoundException exception)
        {
            // Reset so the user can retry after the launch failed.
            this.isRequestingEnable = false;
            this.ShowMessage("Intent received but activity not available");
        }
    }

    private void OnBluetoothEnabled()
    {
        this.ShowDeviceController();
    }

    private void ShowDeviceController()
    {
        var controller = default(EvbeFen.Android.Viewtiful.ViewController);
        // For example, PermissionState "bt4" pushes SetupController on top of this screen, so Back
        // returns here.
        switch (this.PermissionState)
        {
        case "bt4":
            controller = new SetupController { };
            break;
        case "horiba":
            controller = new DeviceListController { };
            break;
        default:
            throw new Exception("Unknown bluetooth device type");
        }

        this.NavigationController.PushViewController(controller, animated: true);
    }

    private Android.Bluetooth.BluetoothAdapter? GetBluetoothAdapter()
    {
        // Returns null when the service is missing; manager.Adapter may also be null, which
        // OnConnectClick reports as no Bluetooth.
        var manager = (Android.Bluetooth.BluetoothManager)this.ApplicationContext.GetSystemService("bluetooth");
        if (manager == null)
        {
            return null;
        }

        return manager.Adapter;
    }
}

internal class SetupController : NavigationActivity
{
    private Android.Views.View layoutRoot;
    private Android.Widget.Button settingsButton;
    private Android.Widget.Button cancelButton;
    protected override int LayoutId
    {
        get { return 2131427495; }
    }
    protected override int ToolbarId
    {
        get { return Resource.Id.screen_toolbar; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private Android.Views.View LayoutRoot
    {
        get { return layoutRoot; }
        set { layoutRoot = value; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.action_button)]
    private Android.Widget.Button SettingsButton
    {
        get { return settingsButton; }
        set { settingsButton = value; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.cancel_button)]
    private Android.Widget.Button CancelButton
    {
        get { return cancelButton; }
        set { cancelButton = value; }
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        CancelButton.Click += this.OnCancelClick;
        SettingsButton.Click += this.OnSettingsClick;
        InsetsExtensions.SetInsetsPadding(LayoutRoot, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
    }

    public override void CompatActivityOnRestart()
    {
        base.CompatActivityOnRestart();

        // Runs when the user comes back from the system settings; once the transport lists a name,
        // the stack is replaced rather than pushed, so Back cannot return to the setup screens.
        if (SettingsManager.Instance.Transport.ListNames().Length != 0)
        {
            var controllers = new EvbeFen.Android.Viewtiful.ViewController[]
            {
                new ScanPromptController(),
            };
            this.NavigationController.SetViewControllers(controllers, animated: true);
        }
    }

    private void OnSettingsClick(object? sender, EventArgs e)
    {
        // Opens the system Bluetooth settings screen; the outcome is picked up in
        // CompatActivityOnRestart, not through a result.
        var intent = new Android.Content.Intent(Android.Provider.Settings.ActionBluetoothSettings);
        try
        {
            this.StartActivity(intent);
        }
        catch(Android.Content.ActivityNotFoundException exception)
        {
            this.ShowMessage("Could not open the Android Bluetooth settings");
        }
    }

    private void OnCancelClick(object? sender, EventArgs e)
    {
        this.InitializeNavigation();
    }
}

internal class DeviceListController : NavigationActivity
{
    private Android.Views.View layoutRoot;
    private Android.Widget.ListView deviceListView;
    private readonly List<EvbeFen.Android.BleDevice> devices = new List<EvbeFen.Android.BleDevice>();
    private EvbeFen.Android.QuickListItem[] items;
    protected override int LayoutId
    {
        get { return 2131427494; }
    }
    protected override int ToolbarId
    {
        get { return Resource.Id.screen_toolbar; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private Android.Views.View LayoutRoot
    {
        get { return layoutRoot; }
        set { layoutRoot = value; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)]
    private Android.Widget.ListView DeviceListView
    {
        get { return deviceListView; }
        set { deviceListView = value; }
    }
    /// <summary>
    /// The shared transport is cast on every access, so this screen works only when that transport
    /// is a DeviceConnector.
    /// </summary>
    private DeviceConnector Connector
    {
        get { return (DeviceConnector)SettingsManager.Instance.Transport; }
    }

    public override void Init()
    {
        base.Init();

        // Scanning starts here and is stopped in DeInit; each found device arrives through
        // OnDeviceFound.
        this.Connector.StartScan(this.OnDeviceFound);
    }

    public override void DeInit()
    {
        // Stopped before base teardown so no further callbacks reach this screen.
        this.Connector.StopScan();

        base.DeInit();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        DeviceListView.ItemClick += this.OnDeviceClick;
        InsetsExtensions.SetWindowInsetsListener(LayoutRoot, new EvbeFen.Android.ApplyWindowInsetsCompat(ApplyInsets));

        this.RefreshList();
    }

    private void RefreshList()
    {
        // The whole list and adapter are rebuilt on every call; each item's Tag carries its device
        // so a click maps back to it. After three finds, items holds three entries in arrival
        // order.
        this.items = this.devices
            .Select(device => new EvbeFen.Android.QuickListText(device.Name, device))
            .ToArray();

        DeviceListView.Adapter = new EvbeFen.Android.QuickListAdapter(this.Activity, this.items);
    }

    private void OnDeviceClick(object? sender, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // Position indexes items, which mirror devices in the order they were found.
        var device = (EvbeFen.Android.BleDevice)this.items[e.Position].Tag!;

        // Registers the picked device with the transport, then replaces the whole stack so Back
        // leaves the setup flow.
        this.Connector.AddKnownDevice(device);

        var controllers = new EvbeFen.Android.Viewtiful.ViewController[]
        {
            new ScanPromptController(),
        };

        this.NavigationController.SetViewControllers(controllers, animated: true);
    }

    private void OnDeviceFound(EvbeFen.Android.BleDevice device)
    {
        // No check for duplicates: a device reported twice is listed twice.
        this.devices.Add(device);

        this.RefreshList();
    }

    private AndroidX.Core.View.WindowInsetsCompat ApplyInsets(Android.Views.View view, AndroidX.Core.View.WindowInsetsCompat insets)
    {
        // System bars plus display cutout, so content avoids notches as well as status and
        // navigation bars.
        var types = AndroidX.Core.View.WindowInsetsCompat.Type.SystemBars() | AndroidX.Core.View.WindowInsetsCompat.Type.DisplayCutout();

        var bars = insets.GetInsets(types);

        // Side insets go on the root and the bottom inset on the list, so the last row can scroll
        // clear of the navigation bar.
        LayoutRoot.SetPadding(bars.Left, 0, bars.Right, 0);
        DeviceListView.SetPadding(0, 0, 0, bars.Bottom);

        // Returning Consumed keeps child views from applying the same insets again.
        return AndroidX.Core.View.WindowInsetsCompat.Consumed;
    }
}

internal class ScanPromptController : NavigationActivity
{
    private Android.Views.View layoutRoot;
    private Android.Widget.Button continueButton;
    protected override int LayoutId
    {
        get { return 2131427491; }
    }
    protected override int ToolbarId
    {
        get { return Resource.Id.screen_toolbar; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private Android.Views.View LayoutRoot
    {
        get { return layoutRoot; }
        set { layoutRoot = value; }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.continue_button_2)]
    private Android.Widget.Button ContinueButton
    {
        get { return continueButton; }
        set { continueButton = value; }
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(LayoutRoot, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        ContinueButton.Click += this.OnContinueClick;
    }

    private void OnContinueClick(object? sender, EventArgs e)
    {
        // Finishing the flow returns to the start of navigation, the same call the cancel buttons
        // make.
        this.InitializeNavigation();
    }
}

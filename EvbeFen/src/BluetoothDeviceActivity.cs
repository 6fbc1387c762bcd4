/*
 * Runs a one-shot device selection for a controller. BeginDeviceSelection stores a callback and,
 * as needed, requests runtime permissions and asks the user to enable Bluetooth. It then lists the
 * entries from SettingsManager and lets the user pick one. Entries that MessageParser treats as
 * status messages also need USB permission, and the answer arrives through a broadcast receiver
 * that is registered only while the view is attached. Every path ends either in doConnect, which
 * passes the chosen name (or null) to the callback, or in onSelectCanceled, which drops the
 * callback without calling it.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using EvbeFen.Android.Viewtiful;
using System;
using System.Collections.Generic;
using System.Linq;

/**
 * A controller that lets the user select either a Bluetooth or a USB device.
 * The name of the selected device is handed to the callback given to BeginDeviceSelection.
 */
abstract class BluetoothDeviceActivity : HudViewControllerBase {


	/// <summary>
	/// Each request code is obtained once, when the class is initialized. The result handlers
	/// compare against these codes to pick out their own answers.
	/// </summary>
	private static int REQUEST_PERMISSIONS = AllocateRequestCode();
	private static int REQUEST_ENABLE_BLUETOOTH = AllocateRequestCode();

	private UsbPermissionReceiver? permissionReceiver;
	private DeviceSelectedHandler? callback;
	private AlertDialog? deviceSelectionDialog;

	protected bool HasCallback => callback != null;

	public override void ViewDidAttachToActivity() {
		base.ViewDidAttachToActivity();
		permissionReceiver = new UsbPermissionReceiver();
		permissionReceiver.PermissionReceived += OnUsbPermissionReceived;
		// The receiver is registered on attach and unregistered on detach, so USB permission
		// answers are handled only in between.
		Activity.RegisterReceiver(permissionReceiver, new IntentFilter(StringTable.GetString(68395)));
	}

	public override void ViewWillDetachFromActivity() {
		// A dialog still open at detach would leave the callback pending. Cancelling here clears
		// it, so a later BeginDeviceSelection does not throw.
		if (deviceSelectionDialog != null) {
			deviceSelectionDialog.Dismiss();
			deviceSelectionDialog = null;
			onSelectCanceled();
		}

		if (permissionReceiver != null) {
			Activity.UnregisterReceiver(permissionReceiver);
			permissionReceiver.PermissionReceived -= OnUsbPermissionReceived;
			permissionReceiver = null;
		}

		base.ViewWillDetachFromActivity();
	}

	protected override void PermissionsResultReceived(int requestCode, string[] permissions, Permission[] grantResults) {
		if (requestCode == REQUEST_PERMISSIONS) {
			// The request counts as granted only if every entry is Granted. An empty result array
			// also passes All.
			if (grantResults.All(r => r == Permission.Granted)) {
				doBeginDeviceConnection();
			} else {
				onSelectCanceled();
				ShowMessage(StringTable.GetString(68450));
			}
		}
	}

	protected override void ActivityResultReceived(int requestCode, [GeneratedEnum] Result resultCode, Intent? data) {
		if (requestCode == REQUEST_ENABLE_BLUETOOTH) {
			if (resultCode == Result.Ok) {
				// Bluetooth has been enabled
				onBluetoothEnabled();
			} else if (resultCode == Result.Canceled) {
				// Enable Bluetooth dialog was canceled
				onSelectCanceled();
			} else {
				onSelectCanceled();
			}
		}
	}


	protected void BeginDeviceSelection(DeviceSelectedHandler callback) {
		System.Diagnostics.Trace.TraceInformation(StringTable.GetString(68123));
		// A pending selection blocks new ones until doConnect or onSelectCanceled clears the
		// stored callback.
		if (HasCallback) {
			throw new InvalidOperationException(StringTable.GetString(68171));
		}
		this.callback = callback;
		BluetoothManager? btManager = ApplicationContext.GetSystemService(StringTable.GetString(68240)).JavaCast<BluetoothManager>();
		var btAdapter = btManager?.Adapter;
		// Without an adapter, the code skips the permission and enable steps and goes straight to
		// the device list.
		if (btAdapter != null) {
			// On API level S and later, two runtime permissions are checked. Only the missing ones
			// are requested, and the flow resumes in PermissionsResultReceived.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.S) {
				// We need additional permissions
				bool bleScanDone = CheckSelfPermission(StringTable.GetString(68224)) == Permission.Granted;
				bool bleConnectDone = CheckSelfPermission(StringTable.GetString(67852)) == Permission.Granted;

				if (!bleScanDone || !bleConnectDone) {
					// We will attempt to require the runtime permission.
					List<string> permissions = new List<string>();
					if (!bleScanDone)    permissions.Add(StringTable.GetString(68224));
					if (!bleConnectDone) permissions.Add(StringTable.GetString(67852));
					RequestPermissions(permissions.ToArray(), REQUEST_PERMISSIONS);
				} else {
					if (btAdapter.IsEnabled) {
						doSelectDevice();
					} else {
						doAskEnableBluetooth();
					}
				}
			} else {
				// No additional permissions
				if (btAdapter.IsEnabled) {
					doSelectDevice();
				} else {
					doAskEnableBluetooth();
				}
			}
		} else {
			// No Bluetooth adapter available
			doSelectDevice();
		}
	}

	/// <summary>
	/// Reached once all requested permissions are granted. It re-reads the adapter, and if there is
	/// none it cancels the selection before throwing.
	/// </summary>
	private void doBeginDeviceConnection() {
		var btManager = ApplicationContext.GetSystemService(StringTable.GetString(67711)).JavaCast<BluetoothManager>();
		var btAdapter = btManager?.Adapter;
		if (btAdapter == null) {
			onSelectCanceled();
			throw new Exception(StringTable.GetString(69482));
		}
		if (btAdapter.IsEnabled) {
			doSelectDevice();
		} else {
			doAskEnableBluetooth();
		}
	}

	private void onBluetoothEnabled() {
		doSelectDevice();
	}

	private void doSelectDevice() {
		string[] drivers = SettingsManager.Instance.ListItems();
		// With no entries, the callback gets null. With one entry, that entry is used without a
		// dialog. With three entries, a three-item list is shown, and tapping index 2 connects
		// drivers[2].
		if (drivers.Length == 0) {
			doConnect(null);
			return;
		} else {
			if (drivers.Length == 1) {
				doConnectDriver(drivers[0]);
			} else {
				var items = VehicleSessionBase<DrareTo.Settings>.CountAndSelect(drivers);
				deviceSelectionDialog = new AlertDialog.Builder(Activity)
					.SetTitle(StringTable.GetString(69508))
					.SetItems(items, (sender, e) => {
						// Clearing the field before connecting stops ViewWillDetachFromActivity
						// from cancelling a choice that has already been made.
						deviceSelectionDialog = null;
						doConnectDriver(drivers[e.Which]);
					})
					.Create();
				deviceSelectionDialog.CancelEvent += (sender, e) => {
					deviceSelectionDialog = null;
					onSelectCanceled();
				};
				deviceSelectionDialog.Show();
			}
		}
	}

	private void doConnectDriver(string driver) {
		// For status-message entries, the short prefix is stripped to get the USB device name, and
		// permission is checked before connecting.
		if (MessageParser.IsStatusMessage(driver)) {
			string deviceName = MessageParser.StripShortPrefix(driver);
			var pendingIntent = PendingIntent.GetBroadcast(Activity, 0, new Intent(StringTable.GetString(69596)), PendingIntentFlags.Mutable);
			var usbManager = ApplicationContext.GetSystemService(StringTable.GetString(69607)).JavaCast<UsbManager>();
			var usbDevice = UsbBulkChannel.FindDeviceByName(ApplicationContext, deviceName);
			if (usbManager!.HasPermission(usbDevice)) {
				doConnect(driver);
			} else {
				// The PendingIntent is mutable so the system can add the device and grant extras;
				// newer Android versions require an explicit mutability flag.
				usbManager.RequestPermission(usbDevice, pendingIntent);
			}
		} else {
			doConnect(driver);
		}
	}

	private void OnUsbPermissionReceived(object? sender, UsbPermissionEventArgs e) {
		if (e.Granted) {
			// The device name is prefixed again before it is handed to the callback, so the
			// callback sees the same kind of name as the other paths.
			doConnect(StringTable.GetString(69214) + e.Device.DeviceName);
		} else {
			onSelectCanceled();
		}
	}

	private void onSelectCanceled() {
		System.Diagnostics.Trace.TraceInformation(StringTable.GetString(68955));
		callback = null;
	}

	private void doConnect(string? device) {
		System.Diagnostics.Trace.TraceInformation(StringTable.GetString(68969));
		var callback = this.callback;
		if (callback != null) {
			// Callback may fire another request by calling BeginDeviceSelection: Accept this while we're no longer busy connecting
			this.callback = null;
			callback(device);
		}
	}

	private void doAskEnableBluetooth() {
		var intent = new Intent(StringTable.GetString(69037));
		try {
			// The outcome arrives in ActivityResultReceived, where Ok continues to the device list
			// and any other result cancels.
			StartActivityForResult(intent, REQUEST_ENABLE_BLUETOOTH);
		} catch (ActivityNotFoundException) {
			// Cannot enable Bluetooth
			onSelectCanceled();
			ShowMessage(StringTable.GetString(69117));
		}
	}

	/// <summary>
	/// Receives the chosen entry, or null when no entries are configured.
	/// </summary>
	protected delegate void DeviceSelectedHandler(string? device);
}

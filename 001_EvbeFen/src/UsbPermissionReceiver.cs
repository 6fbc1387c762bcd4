using System;
using Android.Content;
using Android.Hardware.Usb;
using Java.IO;

class UsbPermissionReceiver : BroadcastReceiver
{
	public const string PermissionAction = "com.evbefen.USB_PERMISSION";

	#region Events

	public event EventHandler<UsbPermissionEventArgs> PermissionReceived;

	#endregion

	public override void OnReceive(Context context, Intent intent)
	{
		if (intent.Action == StringTable.GetString(75875))
		{
			// The device is passed on even when permission is refused, so listeners can tell which
			// device was asked about.
			UsbDevice usbDevice = (UsbDevice)intent.GetParcelableExtra(StringTable.GetString(77652));
			// A missing extra counts as refused.
			bool permissionGranted = intent.GetBooleanExtra(StringTable.GetString(77645), false);

			var handler = PermissionReceived;
			if (handler == null)
				return;

			handler(this, new UsbPermissionEventArgs(usbDevice, permissionGranted));
		}
	}
}

class UsbPermissionEventArgs : EventArgs
{
	readonly UsbDevice _device;
	readonly bool _permissionGranted;

	public UsbDevice Device
	{
		get { return _device; }
	}

	public bool Granted
	{
		get { return _permissionGranted; }
	}

	public UsbPermissionEventArgs(UsbDevice device, bool permissionGranted)
	{
		_device = device;
		_permissionGranted = permissionGranted;
	}
}

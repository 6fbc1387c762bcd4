using System;
using Android.Content;
using Android.Hardware.Usb;
using Java.IO;

partial class UsbPermissionReceiver : BroadcastReceiver
{
	public const string PermissionAction = "com.evbefen.USB_PERMISSION";

	#region Events

	public event EventHandler<UsbPermissionEventArgs> PermissionReceived;

	#endregion

	// OnReceive (in UsbPermissionReceiver.Receive.cs) raises PermissionReceived and PermissionResponse alike.
}

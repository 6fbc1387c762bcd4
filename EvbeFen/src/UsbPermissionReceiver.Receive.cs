/*
 * Turns USB permission broadcasts into .NET events. OnReceive drops intents with any other action
 * and reads the device and the granted flag from the extras. It then raises PermissionReceived
 * first and the PermissionResponse subscribers second, each with its own args object.
 */
using Android.Content;
using Android.Hardware.Usb;
using System;

partial class UsbPermissionReceiver : BroadcastReceiver
{
  public const string ActionUsbPermission = "com.evbefen.USB_PERMISSION";

  event EventHandler<UsbPermissionEventArgs> usbPermissionResult;
  public event EventHandler<UsbPermissionEventArgs> PermissionResponse
  {
    add
    {
      EventHandler<UsbPermissionEventArgs> handler2;
      EventHandler<UsbPermissionEventArgs> handler = usbPermissionResult;
      do
      {
        handler2 = handler;
        // If another thread changed the field since it was read, CompareExchange returns that
        // newer delegate and the loop combines against it again.
        handler = System.Threading.Interlocked.CompareExchange(ref usbPermissionResult, (EventHandler<UsbPermissionEventArgs>)System.Delegate.Combine(handler2, value), handler);
      } while (handler != handler2);
    }
    remove
    {
      EventHandler<UsbPermissionEventArgs> handler2;
      EventHandler<UsbPermissionEventArgs> handler = usbPermissionResult;
      do
      {
        handler2 = handler;
        handler = System.Threading.Interlocked.CompareExchange(ref usbPermissionResult, (EventHandler<UsbPermissionEventArgs>)System.Delegate.Remove(handler2, value), handler);
      } while (handler != handler2);
    }
  }

  public override void OnReceive(Context context, Intent intent)
  {
    if (intent.Action != ActionUsbPermission)
      return;

    var usbDevice = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
    // An absent flag counts as denied.
    bool granted = intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false);
    // Reading the field once keeps a concurrent unsubscribe from nulling it between the check and
    // the call.
    var eventHandler = usbPermissionResult;
    PermissionReceived?.Invoke(this, new UsbPermissionEventArgs(usbDevice, granted));
    if (eventHandler == null)
      return;

    eventHandler(this, new UsbPermissionEventArgs(usbDevice, granted));
  }
}

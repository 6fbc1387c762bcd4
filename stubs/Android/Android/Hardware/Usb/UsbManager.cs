// Stand-in of Android.Hardware.Usb.UsbManager: no USB device is attached to the stand-in device.
using System.Collections.Generic;

namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object
    {
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";
        public static explicit operator UsbManager(Android.Content.SystemService service) => service.Get(() => new UsbManager());
        public IDictionary<string, UsbDevice> DeviceList { get; } = new Dictionary<string, UsbDevice>();
        public bool HasPermission(UsbDevice device) => false;
        public void RequestPermission(UsbDevice device, Android.App.PendingIntent pi) { }
        public UsbDeviceConnection OpenDevice(UsbDevice device) => null;
    }
}

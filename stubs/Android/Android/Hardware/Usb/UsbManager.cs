// Stand-in of Android.Hardware.Usb.UsbManager: no USB device is attached to the stand-in device, unless
// EVBEFEN_ADAPTER names a stand-in vehicle interface (see UsbDevice); the app may use it (permission granted).
using System.Collections.Generic;

namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object
    {
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";
        public static explicit operator UsbManager(Android.Content.SystemService service) => service.Get(() => new UsbManager());
        public IDictionary<string, UsbDevice> DeviceList
        {
            get
            {
                var list = new Dictionary<string, UsbDevice>();
                var attached = UsbDevice.Attached;
                if (attached != null)
                    list.Add(attached.DeviceName, attached);
                return list;
            }
        }
        public bool HasPermission(UsbDevice device) => device != null && device == UsbDevice.Attached;
        public void RequestPermission(UsbDevice device, Android.App.PendingIntent pi) { }
        public UsbDeviceConnection OpenDevice(UsbDevice device) => HasPermission(device) ? new UsbDeviceConnection(device.Host, device.Port) : null;
    }
}

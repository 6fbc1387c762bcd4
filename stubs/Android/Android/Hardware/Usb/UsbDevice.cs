// Stand-in of Android.Hardware.Usb.UsbDevice (none is ever attached).
namespace Android.Hardware.Usb
{
    public class UsbDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        protected UsbDevice() { }
        public string DeviceName { get; protected set; }
        public int VendorId { get; protected set; }
        public int ProductId { get; protected set; }
        public int InterfaceCount => 0;
        public UsbInterface GetInterface(int index) => null;
    }
}

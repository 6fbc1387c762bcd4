// Stand-in of Android.Hardware.Usb.UsbEndpoint.
namespace Android.Hardware.Usb
{
    public class UsbEndpoint : Java.Lang.Object
    {
        protected UsbEndpoint() { }
        internal UsbEndpoint(UsbAddressing direction) { Direction = direction; }
        public UsbAddressing Direction { get; protected set; }
    }
}

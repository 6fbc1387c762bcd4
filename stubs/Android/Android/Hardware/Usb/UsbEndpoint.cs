// Stand-in of Android.Hardware.Usb.UsbEndpoint.
namespace Android.Hardware.Usb
{
    public class UsbEndpoint : Java.Lang.Object
    {
        protected UsbEndpoint() { }
        public UsbAddressing Direction { get; protected set; }
    }
}

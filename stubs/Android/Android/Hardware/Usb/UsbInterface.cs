// Stand-in of Android.Hardware.Usb.UsbInterface.
namespace Android.Hardware.Usb
{
    public class UsbInterface : Java.Lang.Object
    {
        protected UsbInterface() { }
        public UsbClass InterfaceClass { get; protected set; }
        public int EndpointCount => 0;
        public UsbEndpoint GetEndpoint(int index) => null;
    }
}

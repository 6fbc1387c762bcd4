// Stand-in of Android.Hardware.Usb.UsbInterface.
namespace Android.Hardware.Usb
{
    public class UsbInterface : Java.Lang.Object
    {
        readonly UsbEndpoint[] endpoints = new UsbEndpoint[0];
        protected UsbInterface() { }
        internal UsbInterface(UsbClass interfaceClass, params UsbAddressing[] directions)
        {
            InterfaceClass = interfaceClass;
            endpoints = System.Array.ConvertAll(directions, direction => new UsbEndpoint(direction));
        }
        public UsbClass InterfaceClass { get; protected set; }
        public int EndpointCount => endpoints.Length;
        public UsbEndpoint GetEndpoint(int index) => endpoints[index];
    }
}

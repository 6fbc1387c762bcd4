// Stand-in of Android.Hardware.Usb.UsbDevice: the one attached device is the stand-in vehicle interface that
// EVBEFEN_ADAPTER names (see AdapterSetting): vendor 0x2BD7, product 1, a CDC control and a data interface.
namespace Android.Hardware.Usb
{
    public class UsbDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        static UsbDevice attached;
        readonly UsbInterface[] interfaces = new UsbInterface[0];
        internal readonly string Host;
        internal readonly int Port;

        protected UsbDevice() { }

        UsbDevice(string host, int port)
        {
            Host = host;
            Port = port;
            DeviceName = "/dev/bus/usb/001/002";
            VendorId = 0x2BD7;
            ProductId = 1;
            interfaces = new[] { new UsbInterface(UsbClass.Comm, UsbAddressing.In), new UsbInterface(UsbClass.CdcData, UsbAddressing.Out, UsbAddressing.In) };
        }

        internal static UsbDevice Attached
        {
            get
            {
                if (!AdapterSetting.TryGet(out string host, out int port))
                    return null;
                if (attached == null || attached.Host != host || attached.Port != port)
                    attached = new UsbDevice(host, port);
                return attached;
            }
        }

        public string DeviceName { get; protected set; }
        public int VendorId { get; protected set; }
        public int ProductId { get; protected set; }
        public int InterfaceCount => interfaces.Length;
        public UsbInterface GetInterface(int index) => interfaces[index];
    }
}

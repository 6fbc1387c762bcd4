// Stand-in of Android.Hardware.Usb.UsbDeviceConnection (no device, so none is ever opened).
namespace Android.Hardware.Usb
{
    public class UsbDeviceConnection : Java.Lang.Object
    {
        protected UsbDeviceConnection() { }
        public bool ClaimInterface(UsbInterface intf, bool force) => false;
        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout) => -1;
        public void Close() { }
    }
}

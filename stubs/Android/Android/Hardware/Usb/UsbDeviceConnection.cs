// Stand-in of Android.Hardware.Usb.UsbDeviceConnection: the stand-in vehicle interface's bulk endpoints are a
// TCP connection to it (out: sent; in: received, waiting up to the timeout, 0 = no limit).
using System.IO;
using System.Net.Sockets;

namespace Android.Hardware.Usb
{
    public class UsbDeviceConnection : Java.Lang.Object
    {
        readonly TcpClient client;

        protected UsbDeviceConnection() { }

        internal UsbDeviceConnection(string host, int port)
        {
            try { client = new TcpClient(host, port) { NoDelay = true }; }
            catch (SocketException) { }
        }

        public bool ClaimInterface(UsbInterface intf, bool force) => client != null;

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout)
        {
            try
            {
                if (endpoint.Direction == UsbAddressing.Out)
                {
                    client.GetStream().Write(buffer, offset, length);
                    return length;
                }
                client.ReceiveTimeout = timeout;
                int read = client.GetStream().Read(buffer, offset, length);
                return read > 0 ? read : -1;
            }
            catch (IOException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.TimedOut)
            {
                return 0;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        public void Close() => client?.Close();
    }
}

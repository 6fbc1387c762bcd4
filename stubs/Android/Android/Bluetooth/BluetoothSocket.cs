// Stand-in of Android.Bluetooth.BluetoothSocket: the socket of the stand-in vehicle interface is a TCP
// connection to it (see BluetoothDevice).
using System.IO;
using System.Net.Sockets;

namespace Android.Bluetooth
{
    public class BluetoothSocket : Java.Lang.Object
    {
        readonly string host;
        readonly int port;
        TcpClient client;

        protected BluetoothSocket() { }

        internal BluetoothSocket(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public bool IsConnected => client?.Connected ?? false;
        public Stream InputStream => client?.GetStream() ?? Stream.Null;
        public Stream OutputStream => client?.GetStream() ?? Stream.Null;

        public void Connect()
        {
            if (host == null)
                throw new Java.IO.IOException("no Bluetooth on this device");
            try
            {
                client = new TcpClient(host, port) { NoDelay = true };
            }
            catch (SocketException e)
            {
                throw new Java.IO.IOException(e.Message);
            }
        }

        public void Close() => client?.Close();

        protected override void Dispose(bool disposing) => client?.Dispose();
    }
}

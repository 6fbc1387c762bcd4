// Stand-in of Android.Bluetooth.BluetoothDevice: the one paired device is the stand-in vehicle interface that
// EVBEFEN_ADAPTER names (see AdapterSetting), "LANSAVEX-<port>"; its serial port socket is a TCP connection to it.
namespace Android.Bluetooth
{
    public class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        static BluetoothDevice paired;
        readonly string host;
        readonly int port;

        protected BluetoothDevice() { }

        BluetoothDevice(string host, int port)
        {
            this.host = host;
            this.port = port;
            Name = "LANSAVEX-" + port;
            Address = string.Format("02:00:00:00:{0:X2}:{1:X2}", port >> 8, port & 255);
        }

        internal static BluetoothDevice Paired
        {
            get
            {
                if (!AdapterSetting.TryGet(out string host, out int port))
                    return null;
                if (paired == null || paired.host != host || paired.port != port)
                    paired = new BluetoothDevice(host, port);
                return paired;
            }
        }

        public string Name { get; protected set; }
        public string Address { get; protected set; }
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => host == null ? null : new BluetoothSocket(host, port);
        public BluetoothSocket CreateInsecureL2capChannel(int psm) => null;
    }
}

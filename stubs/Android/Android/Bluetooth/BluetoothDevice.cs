// Stand-in of Android.Bluetooth.BluetoothDevice: the one paired device is the stand-in vehicle interface that
// EVBEFEN_ADAPTER=<host>:<port> names ("LANSAVEX-<port>"); its serial port socket is a TCP connection to it.
namespace Android.Bluetooth
{
    public class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        static string pairedSetting;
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
                string setting = System.Environment.GetEnvironmentVariable("EVBEFEN_ADAPTER");
                if (setting != pairedSetting)
                {
                    int colon = setting?.LastIndexOf(':') ?? -1;
                    paired = colon > 0 ? new BluetoothDevice(setting.Substring(0, colon), int.Parse(setting.Substring(colon + 1))) : null;
                    pairedSetting = setting;
                }
                return paired;
            }
        }

        public string Name { get; protected set; }
        public string Address { get; protected set; }
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => host == null ? null : new BluetoothSocket(host, port);
        public BluetoothSocket CreateInsecureL2capChannel(int psm) => null;
    }
}

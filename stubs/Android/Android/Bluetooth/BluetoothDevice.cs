// Stand-in of Android.Bluetooth.BluetoothDevice (none is ever found).
namespace Android.Bluetooth
{
    public class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        protected BluetoothDevice() { }
        public string Name { get; protected set; }
        public string Address { get; protected set; }
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => null;
        public BluetoothSocket CreateInsecureL2capChannel(int psm) => null;
    }
}

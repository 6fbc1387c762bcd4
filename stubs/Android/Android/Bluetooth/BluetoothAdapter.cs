// Stand-in of Android.Bluetooth.BluetoothAdapter: the stand-in device has none (DefaultAdapter is null).
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        protected BluetoothAdapter() { }
        public static BluetoothAdapter DefaultAdapter => null;
        public bool IsEnabled => false;
        public ICollection<BluetoothDevice> BondedDevices => new List<BluetoothDevice>();
        public LE.BluetoothLeScanner BluetoothLeScanner => null;
        public bool StartDiscovery() => false;
        public bool CancelDiscovery() => false;
        public BluetoothDevice GetRemoteDevice(string address) => null;
    }
}

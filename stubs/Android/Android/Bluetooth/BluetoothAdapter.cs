// Stand-in of Android.Bluetooth.BluetoothAdapter: the stand-in device has none (DefaultAdapter is null), unless
// EVBEFEN_ADAPTER names a stand-in vehicle interface (see AdapterSetting): then Bluetooth is
// on and that interface is the one paired device.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        static readonly BluetoothAdapter paired = new BluetoothAdapter();
        protected BluetoothAdapter() { }
        public static BluetoothAdapter DefaultAdapter => BluetoothDevice.Paired == null ? null : paired;
        public bool IsEnabled => BluetoothDevice.Paired != null;
        public ICollection<BluetoothDevice> BondedDevices =>
            BluetoothDevice.Paired == null ? new List<BluetoothDevice>() : new List<BluetoothDevice> { BluetoothDevice.Paired };
        public LE.BluetoothLeScanner BluetoothLeScanner => null;
        public bool StartDiscovery() => false;
        public bool CancelDiscovery() => false;
        public BluetoothDevice GetRemoteDevice(string address) => BluetoothDevice.Paired?.Address == address ? BluetoothDevice.Paired : null;
    }
}

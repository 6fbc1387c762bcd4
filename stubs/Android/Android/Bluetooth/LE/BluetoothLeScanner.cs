// Stand-in of Android.Bluetooth.LE.BluetoothLeScanner (the stand-in device has none).
using System.Collections.Generic;

namespace Android.Bluetooth.LE
{
    public class BluetoothLeScanner : Java.Lang.Object
    {
        protected BluetoothLeScanner() { }
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback) { }
        public void StopScan(ScanCallback callback) { }
    }
}

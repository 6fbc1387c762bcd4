// Stand-in of Android.Bluetooth.LE.ScanResult.
namespace Android.Bluetooth.LE
{
    public class ScanResult : Java.Lang.Object
    {
        protected ScanResult() { }
        public BluetoothDevice Device { get; protected set; }
    }
}

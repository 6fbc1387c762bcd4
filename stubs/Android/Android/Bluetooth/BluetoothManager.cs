// Stand-in of Android.Bluetooth.BluetoothManager: its adapter is BluetoothAdapter.DefaultAdapter (none unless EVBEFEN_ADAPTER is set).
namespace Android.Bluetooth
{
    public class BluetoothManager : Java.Lang.Object
    {
        public static explicit operator BluetoothManager(Android.Content.SystemService service) => service.Get(() => new BluetoothManager());
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }
}

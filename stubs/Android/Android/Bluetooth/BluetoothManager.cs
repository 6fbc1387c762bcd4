// Stand-in of Android.Bluetooth.BluetoothManager: the stand-in device has no Bluetooth, so it has no adapter.
namespace Android.Bluetooth
{
    public class BluetoothManager : Java.Lang.Object
    {
        public static explicit operator BluetoothManager(Android.Content.SystemService service) => service.Get(() => new BluetoothManager());
        public BluetoothAdapter Adapter => null;
    }
}

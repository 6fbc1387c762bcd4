// Stand-in of Android.Manifest: the platform's permission names.
namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}

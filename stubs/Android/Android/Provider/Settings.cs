// Stand-in of Android.Provider.Settings: the platform's settings screens' intent actions.
namespace Android.Provider
{
    public sealed class Settings : Java.Lang.Object
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
    }
}

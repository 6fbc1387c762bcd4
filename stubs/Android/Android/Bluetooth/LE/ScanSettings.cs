// Stand-in of Android.Bluetooth.LE.ScanSettings.
namespace Android.Bluetooth.LE
{
    public sealed class ScanSettings : Java.Lang.Object
    {
        ScanSettings() { }

        public class Builder : Java.Lang.Object
        {
            public ScanSettings Build() => new ScanSettings();
        }
    }
}

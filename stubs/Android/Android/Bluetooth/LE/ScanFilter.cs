// Stand-in of Android.Bluetooth.LE.ScanFilter.
namespace Android.Bluetooth.LE
{
    public sealed class ScanFilter : Java.Lang.Object
    {
        ScanFilter() { }
        public string DeviceAddress { get; private set; }
        public Android.OS.ParcelUuid ServiceUuid { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly ScanFilter filter = new ScanFilter();
            public Builder SetDeviceAddress(string deviceAddress) { filter.DeviceAddress = deviceAddress; return this; }
            public Builder SetServiceUuid(Android.OS.ParcelUuid serviceUuid) { filter.ServiceUuid = serviceUuid; return this; }
            public ScanFilter Build() => filter;
        }
    }
}

// Stand-in of Android.OS.BatteryManager: the stand-in device runs on mains power, its battery full.
namespace Android.OS
{
    public class BatteryManager : Java.Lang.Object
    {
        public static explicit operator BatteryManager(Android.Content.SystemService service) => service.Get(() => new BatteryManager());
        public int GetIntProperty(int id) => id == (int)BatteryProperty.Capacity ? 100 : 0;
    }
}

// Stand-in of Android.Net.Wifi.WifiManager (the app imports the namespace and calls none of it).
namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
    }
}

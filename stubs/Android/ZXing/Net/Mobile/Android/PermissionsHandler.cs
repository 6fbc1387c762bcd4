// Stand-in of ZXing.Net.Mobile.Android.PermissionsHandler (ZXing mobile; the app imports the namespace and calls none of it).
namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
    }
}

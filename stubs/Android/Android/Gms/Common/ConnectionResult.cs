// Stand-in of Android.Gms.Common.ConnectionResult (Google Play services): the result codes read by the app.
namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }
}

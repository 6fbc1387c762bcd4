// Stand-in of Android.Gms.Common.GoogleApiAvailability (Google Play services): reports the services present, so
// the screens that offer them (store map, dealer locator) open.
using Android.Content;

namespace Android.Gms.Common
{
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public virtual int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

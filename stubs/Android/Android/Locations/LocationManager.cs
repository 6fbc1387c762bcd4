// Stand-in of Android.Locations.LocationManager: the stand-in device has no location provider, so no fix comes.
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public static explicit operator LocationManager(Android.Content.SystemService service) => service.Get(() => new LocationManager());
        public bool IsProviderEnabled(string provider) => false;
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener) { }
        public void RemoveUpdates(ILocationListener listener) { }
    }
}

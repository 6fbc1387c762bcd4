// Stand-in of Android.Locations.LocationManager: the stand-in device has no location provider, so no fix comes,
// unless the setting EVBEFEN_LOCATION="latitude,longitude[,altitude]" (read at each use) gives the GPS provider a fix: it is then
// enabled and hands that fix to each listener on the main loop, at once and at each requested interval. Its one
// provider answers to any name, since the app names providers by hidden strings.
using System;
using System.Globalization;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public static explicit operator LocationManager(Android.Content.SystemService service) => service.Get(() => new LocationManager());

        static double[] fix => Array.ConvertAll((Environment.GetEnvironmentVariable("EVBEFEN_LOCATION") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries), s => double.Parse(s, CultureInfo.InvariantCulture));
        readonly System.Collections.Generic.List<ILocationListener> listeners = new System.Collections.Generic.List<ILocationListener>();

        public bool IsProviderEnabled(string provider) => fix.Length >= 2;

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            if (!IsProviderEnabled(provider)) return;
            listeners.Add(listener);
            var handler = new Android.OS.Handler();
            void Deliver()
            {
                if (!listeners.Contains(listener)) return;
                listener.OnLocationChanged(new Location(provider) { Latitude = fix[0], Longitude = fix[1], Altitude = fix.Length > 2 ? fix[2] : 0 });
                handler.PostDelayed(Deliver, Math.Max(minTime, 100));
            }
            handler.Post(Deliver);
        }

        public void RemoveUpdates(ILocationListener listener) => listeners.Remove(listener);
    }
}

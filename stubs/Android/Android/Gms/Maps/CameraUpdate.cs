// Stand-in of Android.Gms.Maps.CameraUpdate (Google Maps): where the camera is to move.
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float zoom) { }
    }
}

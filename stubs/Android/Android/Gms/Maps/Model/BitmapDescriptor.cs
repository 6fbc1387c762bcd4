// Stand-in of Android.Gms.Maps.Model.BitmapDescriptor (Google Maps): a marker icon, by drawable resource id.
namespace Android.Gms.Maps.Model
{
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId) { ResourceId = resourceId; }
        internal int ResourceId { get; }
    }
}

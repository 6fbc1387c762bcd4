// Stand-in of Android.Gms.Maps.Model.BitmapDescriptorFactory (Google Maps): marker icons.
namespace Android.Gms.Maps.Model
{
    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }
}

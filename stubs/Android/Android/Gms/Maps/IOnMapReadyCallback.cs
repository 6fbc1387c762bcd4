// Stand-in of Android.Gms.Maps.IOnMapReadyCallback (Google Maps): told when a map view's map is ready.
namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }
}

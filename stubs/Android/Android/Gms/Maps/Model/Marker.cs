// Stand-in of Android.Gms.Maps.Model.Marker (Google Maps): a marker on a map, with the app's tag.
namespace Android.Gms.Maps.Model
{
    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
        }

        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }
        public Java.Lang.Object Tag { get; set; }
    }
}

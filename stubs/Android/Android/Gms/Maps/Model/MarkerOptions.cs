// Stand-in of Android.Gms.Maps.Model.MarkerOptions (Google Maps): what a new marker shows.
namespace Android.Gms.Maps.Model
{
    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position { get; private set; }
        internal string Title { get; private set; }
        internal string Snippet { get; private set; }
        internal BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }
}

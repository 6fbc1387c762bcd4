// Stand-in of Android.Gms.Maps.MapView (Google Maps): a view holding one map; the map is handed out on the main
// loop once the view is created, and its markers are the view's rows ("title: snippet").
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Gms.Maps
{
    public class MapView : FrameLayout
    {
        GoogleMap map;
        LinearLayout rows;

        public MapView(Context context) : base(context) { }
        public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void OnCreate(Bundle savedInstanceState)
        {
            map = new GoogleMap(this);
            rows = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            AddView(rows);
        }

        public void GetMapAsync(IOnMapReadyCallback callback) => new Handler(Looper.MainLooper).Post(() => callback.OnMapReady(map));

        public void OnStart() { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnStop() { }
        public void OnDestroy() { }
        public void OnLowMemory() { }
        public void OnSaveInstanceState(Bundle outState) { }

        internal void ShowMarkers()
        {
            rows.RemoveAllViews();
            foreach (var marker in map.Markers)
            {
                var row = new TextView(Context) { Text = marker.Title + (marker.Snippet != null ? ": " + marker.Snippet : "") };
                var shown = marker;
                row.Click += (sender, e) => map.ClickInfoWindow(shown);
                rows.AddView(row);
            }
        }
    }
}

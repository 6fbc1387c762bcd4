// Stand-in of Android.Gms.Maps.GoogleMap (Google Maps): no tiles; the map holds its markers, each shown in its map
// view as a row that opens the marker's info window when tapped (InfoWindowClick), without a location (the device has none).
using System;
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public sealed class GoogleMap : Java.Lang.Object
    {
        readonly MapView view;
        readonly List<Marker> markers = new List<Marker>();

        internal GoogleMap(MapView view) { this.view = view; }

        internal IReadOnlyList<Marker> Markers => markers;

        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;
        public event EventHandler<MyLocationButtonClickEventArgs> MyLocationButtonClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            markers.Add(marker);
            view.ShowMarkers();
            return marker;
        }

        public void Clear()
        {
            markers.Clear();
            view.ShowMarkers();
        }

        // No tiles to move; the markers show wherever the camera is.
        public void AnimateCamera(CameraUpdate update) { }

        internal void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));

        public sealed class MyLocationChangeEventArgs : EventArgs
        {
            internal MyLocationChangeEventArgs(Android.Locations.Location location) { Location = location; }
            public Android.Locations.Location Location { get; }
        }

        public sealed class MyLocationButtonClickEventArgs : EventArgs
        {
        }

        public sealed class InfoWindowClickEventArgs : EventArgs
        {
            internal InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }
    }
}

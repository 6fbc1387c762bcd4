// Stand-in of Android.Views.WindowMetrics.
namespace Android.Views
{
    public sealed class WindowMetrics : Java.Lang.Object
    {
        internal WindowMetrics(Android.Graphics.Rect bounds) { Bounds = bounds; }
        public Android.Graphics.Rect Bounds { get; }
    }
}

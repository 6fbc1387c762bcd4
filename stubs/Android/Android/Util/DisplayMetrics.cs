// Stand-in of Android.Util.DisplayMetrics.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
        internal static DisplayMetrics Screen() => new DisplayMetrics
        {
            WidthPixels = Android.Views.Display.WidthPixels, HeightPixels = Android.Views.Display.HeightPixels,
            Density = Android.Views.Display.Density, ScaledDensity = Android.Views.Display.Density,
            DensityDpi = (DisplayMetricsDensity)(int)(160 * Android.Views.Display.Density), Xdpi = 400, Ydpi = 400,
        };
        internal void SetTo(DisplayMetrics o) { WidthPixels = o.WidthPixels; HeightPixels = o.HeightPixels; Density = o.Density; ScaledDensity = o.ScaledDensity; DensityDpi = o.DensityDpi; Xdpi = o.Xdpi; Ydpi = o.Ydpi; }
    }
}

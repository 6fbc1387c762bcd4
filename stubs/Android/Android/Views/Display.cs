// Stand-in of Android.Views.Display: the stand-in device's screen.
namespace Android.Views
{
    public class Display : Java.Lang.Object
    {
        internal const int WidthPixels = 1080, HeightPixels = 1920;
        internal const float Density = 2.5f;
        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics) => outMetrics.SetTo(Android.Util.DisplayMetrics.Screen());
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics) => outMetrics.SetTo(Android.Util.DisplayMetrics.Screen());
        public void GetRealSize(Android.Graphics.Point outSize) { outSize.X = WidthPixels; outSize.Y = HeightPixels; }
        public void GetSize(Android.Graphics.Point outSize) => GetRealSize(outSize);
    }
}

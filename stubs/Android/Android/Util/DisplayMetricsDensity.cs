// Stand-in of Android.Util.DisplayMetricsDensity.
namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Default = 160,
        Medium = 160,
        High = 240,
        Xhigh = 320,
        Xxhigh = 480,
    }
}

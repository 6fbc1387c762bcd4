// Stand-in of Android.Util.TypedValue.
namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
        public int ResourceId { get; set; }
        public DataType Type { get; set; }
        public float GetDimension(DisplayMetrics metrics) => Data * metrics.Density;
    }
}

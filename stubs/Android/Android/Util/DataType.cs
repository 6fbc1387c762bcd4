// Stand-in of Android.Util.DataType: the kind of value a TypedValue holds.
namespace Android.Util
{
    public enum DataType
    {
        Null = 0,
        Dimension = 5,
        FirstColorInt = 28,
        LastColorInt = 31,
    }
}

// Stand-in of Android.Text.SpanTypes.
namespace Android.Text
{
    [System.Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
    }
}

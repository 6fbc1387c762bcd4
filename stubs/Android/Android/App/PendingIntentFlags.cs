// Stand-in of Android.App.PendingIntentFlags.
namespace Android.App
{
    [System.Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        Immutable = 67108864,
        Mutable = 33554432,
    }
}

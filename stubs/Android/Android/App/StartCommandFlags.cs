// Stand-in of Android.App.StartCommandFlags.
namespace Android.App
{
    [System.Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }
}

// Stand-in of Android.Views.WindowManagerFlags.
namespace Android.Views
{
    [System.Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
        Secure = 8192,
    }
}

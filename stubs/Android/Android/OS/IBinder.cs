// Stand-in of Android.OS.IBinder.
namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject
    {
    }
}

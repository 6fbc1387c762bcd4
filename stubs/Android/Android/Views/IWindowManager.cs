// Stand-in of Android.Views.IWindowManager.
namespace Android.Views
{
    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
        WindowMetrics CurrentWindowMetrics { get; }
    }
}

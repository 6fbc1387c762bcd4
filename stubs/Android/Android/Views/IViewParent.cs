// Stand-in of Android.Views.IViewParent.
namespace Android.Views
{
    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }
}

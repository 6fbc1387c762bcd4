// Stand-in of Java.Lang.IRunnable.
namespace Java.Lang
{
    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }
}

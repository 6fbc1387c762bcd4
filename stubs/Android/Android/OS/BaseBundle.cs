// Stand-in of Android.OS.BaseBundle: the base of Bundle; the getters called through it.
namespace Android.OS
{
    public abstract class BaseBundle : Java.Lang.Object
    {
        public abstract int GetInt(string key);
    }
}

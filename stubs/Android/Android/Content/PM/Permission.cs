// Stand-in of Android.Content.PM.Permission (grant result).
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

// Stand-in of Android.Util.Log (the app names it and calls none of it).
namespace Android.Util
{
    public static class Log
    {
    }
}

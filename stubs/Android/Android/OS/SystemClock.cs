// Stand-in of Android.OS.SystemClock.
namespace Android.OS
{
    public static class SystemClock
    {
        static readonly System.Diagnostics.Stopwatch uptime = System.Diagnostics.Stopwatch.StartNew();
        public static long UptimeMillis() => uptime.ElapsedMilliseconds;
        public static long ElapsedRealtime() => uptime.ElapsedMilliseconds;
    }
}

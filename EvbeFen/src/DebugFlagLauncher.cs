using Android.Content;
using Android.Content.PM;

/// <summary>
/// Offers a debugger to an app built debuggable; a release build starts nothing.
/// </summary>
internal static class DebugFlagLauncher
{
    public static void StartIfDebuggable(Context context)
    {
        if ((context.ApplicationInfo.Flags & ApplicationInfoFlags.Debuggable) != 0)
            System.Diagnostics.Debugger.Launch();
    }
}

// Stand-in of Android.Content.PM.ApplicationInfoFlags: the application's manifest flags (none set here).
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ApplicationInfoFlags
    {
        Debuggable = 2,
    }
}

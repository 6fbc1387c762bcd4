// Stand-in of Android.Content.ActivityFlags (intent flags).
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        NoHistory = 1073741824,
        SingleTop = 536870912,
        NewTask = 268435456,
        ClearTop = 67108864,
        ReorderToFront = 131072,
        NoAnimation = 65536,
        ClearTask = 32768,
    }
}

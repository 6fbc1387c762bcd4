// Stand-in of AndroidX.Core.View.WindowInsetsCompat: the window insets by type, over the platform insets.
using Android.Views;
using AndroidX.Core.Graphics;

namespace AndroidX.Core.View
{
    public class WindowInsetsCompat : Java.Lang.Object
    {
        public static readonly WindowInsetsCompat Consumed = new WindowInsetsCompat(WindowInsets.Consumed);

        readonly WindowInsets insets;

        WindowInsetsCompat(WindowInsets insets) { this.insets = insets; }

        public static WindowInsetsCompat ToWindowInsetsCompat(WindowInsets insets) => new WindowInsetsCompat(insets);

        public WindowInsets ToWindowInsets() => insets;

        // The platform insets are the system bars; the stand-in device has no display cutout.
        public Insets GetInsets(int typeMask) => (typeMask & Type.SystemBars()) == 0 ? Insets.None
            : Insets.Of(insets.SystemWindowInsetLeft, insets.SystemWindowInsetTop, insets.SystemWindowInsetRight, insets.SystemWindowInsetBottom);

        public static class Type
        {
            public static int SystemBars() => 7;
            public static int DisplayCutout() => 128;
        }
    }
}

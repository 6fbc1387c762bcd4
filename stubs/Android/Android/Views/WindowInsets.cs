// Stand-in of Android.Views.WindowInsets: the sizes of the system bars over the window's edges.
namespace Android.Views
{
    public sealed class WindowInsets : Java.Lang.Object
    {
        public static readonly WindowInsets Consumed = new WindowInsets(0, 0, 0, 0, true);
        // The stand-in device shows no system bars.
        internal static readonly WindowInsets Device = new WindowInsets(0, 0, 0, 0, false);

        internal WindowInsets(int left, int top, int right, int bottom, bool consumed)
        {
            SystemWindowInsetLeft = left;
            SystemWindowInsetTop = top;
            SystemWindowInsetRight = right;
            SystemWindowInsetBottom = bottom;
            IsConsumed = consumed;
        }

        public int SystemWindowInsetLeft { get; }
        public int SystemWindowInsetTop { get; }
        public int SystemWindowInsetRight { get; }
        public int SystemWindowInsetBottom { get; }
        public bool IsConsumed { get; }

        // The system window insets are the only kind the stand-in device has, whatever the type mask.
        public Android.Graphics.Insets GetInsets(int typeMask) =>
            Android.Graphics.Insets.Of(SystemWindowInsetLeft, SystemWindowInsetTop, SystemWindowInsetRight, SystemWindowInsetBottom);

        public static class Type
        {
            public static int StatusBars() => 1;
            public static int NavigationBars() => 2;
            public static int SystemBars() => StatusBars() | NavigationBars();
        }
    }
}

// Stand-in of AndroidX.Core.View.WindowCompat: window helpers that hand on to the stand-in Window.
using Android.Views;

namespace AndroidX.Core.View
{
    public static class WindowCompat
    {
        public static void SetDecorFitsSystemWindows(Window window, bool decorFitsSystemWindows) => window.SetDecorFitsSystemWindows(decorFitsSystemWindows);
        public static WindowInsetsControllerCompat GetInsetsController(Window window, global::Android.Views.View view) => new WindowInsetsControllerCompat(window, view);
    }
}

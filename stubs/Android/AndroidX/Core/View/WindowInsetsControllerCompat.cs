// Stand-in of AndroidX.Core.View.WindowInsetsControllerCompat: shows and hides the window's system bars.
using Android.Views;

namespace AndroidX.Core.View
{
    public class WindowInsetsControllerCompat : Java.Lang.Object
    {
        public const int BehaviorShowTransientBarsBySwipe = 2;

        public WindowInsetsControllerCompat(Window window, global::Android.Views.View view) { }

        public int SystemBarsBehavior { get; set; }
        public bool SystemBarsHidden { get; private set; }

        public void Hide(int types) { if ((types & WindowInsetsCompat.Type.SystemBars()) != 0) SystemBarsHidden = true; }
        public void Show(int types) { if ((types & WindowInsetsCompat.Type.SystemBars()) != 0) SystemBarsHidden = false; }
    }
}

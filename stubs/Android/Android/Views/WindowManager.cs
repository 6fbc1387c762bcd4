// Stand-in of the platform's window manager: one screen of 1080 x 1920 pixels.
namespace Android.Views
{
    public sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManager Shared = new WindowManager();
        public Display DefaultDisplay { get; } = new Display();
        public WindowMetrics CurrentWindowMetrics => new WindowMetrics(new Android.Graphics.Rect(0, 0, Display.WidthPixels, Display.HeightPixels));
    }
}

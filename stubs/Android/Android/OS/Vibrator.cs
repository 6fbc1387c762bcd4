// Stand-in of Android.OS.Vibrator: the stand-in device has no vibrator; a vibration does nothing.
namespace Android.OS
{
    public class Vibrator : Java.Lang.Object
    {
        public static explicit operator Vibrator(Android.Content.SystemService service) => service.Get(() => new Vibrator());
        public void Vibrate(long milliseconds) { }
        public void Vibrate(VibrationEffect vibe) { }
    }
}

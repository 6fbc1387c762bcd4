// Stand-in of Android.OS.VibratorManager.
namespace Android.OS
{
    public class VibratorManager : Java.Lang.Object
    {
        public static explicit operator VibratorManager(Android.Content.SystemService service) => service.Get(() => new VibratorManager());
        public Vibrator DefaultVibrator => (Vibrator)new Android.Content.SystemService(null);
    }
}

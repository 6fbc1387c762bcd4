// Stand-in of Android.Content.BroadcastReceiver: no broadcasts come from the stand-in device.
namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

/*
 * Runs as a started, unbindable service that puts itself in the foreground behind an ongoing,
 * silent notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using DrareTo.Droid;

[Service]
class SilentForegroundService : Service
{
    public override IBinder OnBind(Intent intent)
    {
        return null;
    }

    public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
    {
        Notification notification = new NotificationCompat.Builder(this, LabelProvider.ChannelId)
            .SetContentTitle(ResourceText.GetString2(860975))
            .SetContentText(ResourceText.GetString2(860954))
            .SetSmallIcon(Resource.Drawable.DefaultAppIconsAppIconForeground)
            .SetOngoing(true)
            .SetNotificationSilent()
            .Build();

        StartForeground(100, notification);
        // The service is not recreated if the system kills it.
        return StartCommandResult.NotSticky;
    }
}

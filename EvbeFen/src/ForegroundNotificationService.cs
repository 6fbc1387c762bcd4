/*
 * Keeps the app running in the background as a started, unbound Android service that shows a
 * silent, ongoing notification on the data log channel and asks to be restarted if the system
 * kills it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using DrareTo.Droid;

[Service]
class ForegroundNotificationService : Service
{
    public override IBinder OnBind(Intent intent)
    {
        return null;
    }
    public override Android.App.StartCommandResult OnStartCommand(Intent intent, Android.App.StartCommandFlags flags, int startId)
    {
        Notification notification;
        var builder = new AndroidX.Core.App.NotificationCompat.Builder(this, ChannelIds.DataLog);
        notification = builder.SetContentTitle("DataTalk")
                   .SetContentText("Running in background")
                   .SetSmallIcon(Resource.Drawable.ic_stat_logging)
                   .SetOngoing(true)
                   .SetSilent(true)
                   .Build();
        // Reusing id 100 on each start updates the single notification instead of adding another.
        StartForeground(100, notification);
        return StartCommandResult.Sticky;
    }
}

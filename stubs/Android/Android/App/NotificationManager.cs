// Stand-in of Android.App.NotificationManager: a posted notification is printed.
using System;

namespace Android.App
{
    public class NotificationManager : Java.Lang.Object
    {
        public static explicit operator NotificationManager(Android.Content.SystemService service) => service.Get(() => new NotificationManager());
        // The channels the app has made (from its start: ActivityThread.Bind).
        internal static readonly System.Collections.Generic.HashSet<string> Channels = new System.Collections.Generic.HashSet<string>();
        public void CreateNotificationChannel(NotificationChannel channel) => Channels.Add(channel.Id);
        public void Notify(int id, Notification notification) => Console.WriteLine($"[notification] {notification}");
    }
}

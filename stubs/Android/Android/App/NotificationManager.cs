// Stand-in of Android.App.NotificationManager: a posted notification is printed.
using System;

namespace Android.App
{
    public class NotificationManager : Java.Lang.Object
    {
        public static explicit operator NotificationManager(Android.Content.SystemService service) => service.Get(() => new NotificationManager());
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification) => Console.WriteLine($"[notification] {notification}");
    }
}

// Stand-in of Android.App.Service: created and started by ActivityThread when the app starts it.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        protected Service(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Application Application => ActivityThread.Current.Application;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        // As on API 26 and later, a foreground notification must go to a channel the app has made.
        public void StartForeground(int id, Notification notification)
        {
            if (!NotificationManager.Channels.Contains(notification.ChannelId))
                throw new InvalidOperationException("Bad notification for startForeground: no channel " + notification.ChannelId);
            Console.WriteLine($"[notification] {notification}");
        }
        public void StopForeground(bool removeNotification) { }
        public void StopSelf() => ActivityThread.Current.StopService(new Intent(this, GetType()));
    }
}

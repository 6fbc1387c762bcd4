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
        public void StartForeground(int id, Notification notification) => Console.WriteLine($"[notification] {notification}");
        public void StopForeground(bool removeNotification) { }
        public void StopSelf() => ActivityThread.Current.StopService(new Intent(this, GetType()));
    }
}

// Stand-in of AndroidX.Core.App.NotificationCompat: its Builder builds a Notification from the texts given.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetSilent(bool silent) => this;
            public Builder SetNotificationSilent() => this;
            public Notification Build() => notification;
        }
    }
}

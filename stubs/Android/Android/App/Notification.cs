// Stand-in of Android.App.Notification: its texts, printed when shown.
namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string ChannelId { get; set; }
        public override string ToString() => Title + (Text != null ? ": " + Text : "");
    }
}

// Stand-in of Android.App.ActionBar: the activity's title bar (a Toolbar when one is set).
using Android.Content;

namespace Android.App
{
    public class ActionBar : Java.Lang.Object
    {
        readonly Activity activity;
        internal ActionBar(Activity activity) { this.activity = activity; }
        internal Android.Widget.Toolbar Toolbar { get; set; }
        public Context ThemedContext => activity;
        public string Title { get => activity.Title; set => activity.Title = value; }
        public string Subtitle { get => Toolbar != null ? Toolbar.Subtitle : subtitle; set { if (Toolbar != null) Toolbar.Subtitle = value; else subtitle = value; } }
        string subtitle;
        public Java.Lang.ICharSequence SubtitleFormatted { get => Subtitle == null ? null : new Java.Lang.String(Subtitle); set => Subtitle = value?.ToString(); }
        public bool IsShowing { get; private set; } = true;
        public bool HomeAsUp { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
    }
}

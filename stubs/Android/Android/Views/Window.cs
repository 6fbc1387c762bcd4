// Stand-in of Android.Views.Window: holds the activity's view tree under its decor view.
namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        public const int IdAndroidContent = Android.Resource.Id.Content;
        public Window(Android.Content.Context context) { Context = context; DecorView = new Android.Widget.FrameLayout(context) { Id = IdAndroidContent }; }
        public Android.Content.Context Context { get; }
        public View DecorView { get; }
        public WindowManagerFlags Flags { get; private set; }
        public SoftInput SoftInputMode { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public void SetDecorFitsSystemWindows(bool decorFitsSystemWindows) { }
        internal void SetContentView(View view)
        {
            var content = (ViewGroup)DecorView;
            content.RemoveAllViews();
            content.AddView(view);
            content.RequestApplyInsets();
        }
        public override string ToString() => $"Window{{flags={Flags}}}";
    }
}

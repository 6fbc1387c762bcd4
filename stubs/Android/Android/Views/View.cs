// Stand-in of Android.Views.View: holds its state, fires its listeners, finds views by id in its subtree.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        IOnClickListener clickListener;
        IOnLongClickListener longClickListener;
        IOnTouchListener touchListener;
        ClickDispatcher clickEvents;
        LongClickDispatcher longClickEvents;
        TouchDispatcher touchEvents;
        bool? clickable;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
            if (attrs is XmlAttributeSet a)
            {
                Id = a.GetId("id", NoId);
                Tag = a.GetText("tag") is string tag ? new Java.Lang.String(tag) : null;
                Visibility = a.GetValue("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
                Enabled = a.GetValue("enabled") != "false";
                ContentDescription = a.GetText("contentDescription");
            }
        }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs, defStyleAttr) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.Shared;
        public virtual int Id { get; set; } = NoId;
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Clickable { get => clickable ?? clickListener != null; set => clickable = value; }
        public virtual bool LongClickable { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool Selected { get; set; }
        public virtual bool Activated { get; set; }
        public virtual bool KeepScreenOn { get; set; }
        public virtual bool FitsSystemWindows { get; set; }
        public virtual float Alpha { get; set; } = 1f;
        public float TranslationX { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public float Rotation { get; set; }
        public virtual string ContentDescription { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public View RootView { get { var v = this; while (v.Parent is View p) v = p; return v; } }
        public virtual Android.Graphics.Drawables.Drawable Background { get; set; }
        public virtual Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
        public int Left { get; set; }
        public int ScrollX { get; set; }
        public int ScrollY { get; private set; }
        /// <summary>
        /// Only stores the offsets, whereas Android also calls OnScrollChanged and redraws when the
        /// position changes.
        /// </summary>
        public virtual void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
        public bool HorizontalScrollBarEnabled { get; set; } = true;
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public virtual StatusBarVisibility SystemUiVisibility { get; set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        /// <summary>
        /// A visible view with no parent counts as shown here, while Android returns false for a
        /// view that is not attached to a window.
        /// </summary>
        public bool IsShown { get { for (View v = this; v != null; v = v.Parent as View) if (v.Visibility != ViewStates.Visible) return false; return true; } }

        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public virtual void SetBackgroundColor(Android.Graphics.Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);
        /// <summary>
        /// The resource id is ignored and the background is left unchanged, whereas Android loads
        /// that drawable as the background.
        /// </summary>
        public virtual void SetBackgroundResource(int resid) { }
        /// <summary>
        /// Empty here, whereas Android schedules a redraw.
        /// </summary>
        public void Invalidate() { }
        /// <summary>
        /// Empty here, whereas Android schedules a new layout pass of the tree.
        /// </summary>
        public virtual void RequestLayout() { }
        /// <summary>
        /// Always reports success, whereas Android returns false when the view cannot take focus,
        /// for example when it is not focusable or not visible.
        /// </summary>
        public bool RequestFocus() => true;
        public void ClearFocus() { }
        // No view holds the focus on the stand-in.
        public View FindFocus() => null;
        public void CancelPendingInputEvents() { }
        public void BringToFront() => (Parent as ViewGroup)?.BringChildToFront(this);
        // View animations are not played; the view stays as it is.
        public void StartAnimation(Android.Views.Animations.Animation animation) { }
        public void ClearAnimation() { }

        // No stand-in view keeps state of its own, so the hierarchy state is empty.
        public void SaveHierarchyState(SparseArray<Android.OS.IParcelable> container) { }
        public void RestoreHierarchyState(SparseArray<Android.OS.IParcelable> container) { }

        IOnApplyWindowInsetsListener applyWindowInsetsListener;
        public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener listener) => applyWindowInsetsListener = listener;
        public virtual WindowInsets OnApplyWindowInsets(WindowInsets insets) => insets;
        public virtual WindowInsets DispatchApplyWindowInsets(WindowInsets insets) =>
            applyWindowInsetsListener != null ? applyWindowInsetsListener.OnApplyWindowInsets(this, insets) : OnApplyWindowInsets(insets);
        // Applies the device's insets again from the root of the tree.
        public void RequestApplyInsets() => RootView.DispatchApplyWindowInsets(WindowInsets.Device);
        public bool Post(Action action) => new Android.OS.Handler().Post(action);
        public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler().PostDelayed(action, delayMillis);

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        /// <summary>
        /// The mode bits are ignored and the size part is always used. Android's default instead
        /// takes the suggested minimum size when the spec is unspecified.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            int oldw = Width, oldh = Height;
            Left = l; Top = t; Right = r; Bottom = b;
            if (changed && (oldw != Width || oldh != Height)) OnSizeChanged(Width, Height, oldw, oldh);
            OnLayout(changed, l, t, r, b);
        }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
        public View FindViewWithTag(Java.Lang.Object tag) => FindViewWithTagTraversal(tag);
        /// <summary>
        /// Tags are compared through ToString, so two tags with equal text match. A null tag also
        /// matches a view that has no tag, whereas Android's FindViewWithTag returns null for a
        /// null tag.
        /// </summary>
        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => Equals(Tag?.ToString(), tag?.ToString()) ? this : null;

        public void SetOnClickListener(IOnClickListener l) { clickListener = l; if (l != null) clickable ??= true; }
        /// <summary>
        /// Passing null clears LongClickable here, whereas Android leaves the flag set.
        /// </summary>
        public void SetOnLongClickListener(IOnLongClickListener l) { longClickListener = l; LongClickable = l != null; }
        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
        public virtual bool PerformClick()
        {
            if (clickListener == null) return false;
            clickListener.OnClick(this);
            return true;
        }
        public virtual bool PerformLongClick() => longClickListener != null && longClickListener.OnLongClick(this);
        /// <summary>
        /// The touch listener is called even when the view is disabled, whereas Android skips it
        /// for a disabled view.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => touchListener != null && touchListener.OnTouch(this, e) || OnTouchEvent(e);
        /// <summary>
        /// Always returns false, whereas Android's default handles presses on clickable views,
        /// performs the click on release and returns true for them.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        // As in Xamarin, an event shares the single listener slot of its kind.
        public event EventHandler Click
        {
            add { if (clickListener != clickEvents || clickEvents == null) SetOnClickListener(clickEvents = new ClickDispatcher()); clickEvents.Handler += value; }
            remove { if (clickEvents != null) clickEvents.Handler -= value; }
        }
        public event EventHandler<LongClickEventArgs> LongClick
        {
            add { if (longClickListener != longClickEvents || longClickEvents == null) SetOnLongClickListener(longClickEvents = new LongClickDispatcher()); longClickEvents.Handler += value; }
            remove { if (longClickEvents != null) longClickEvents.Handler -= value; }
        }
        public event EventHandler<TouchEventArgs> Touch
        {
            add { if (touchListener != touchEvents || touchEvents == null) SetOnTouchListener(touchEvents = new TouchDispatcher()); touchEvents.Handler += value; }
            remove { if (touchEvents != null) touchEvents.Handler -= value; }
        }

        sealed class ClickDispatcher : Java.Lang.Object, IOnClickListener
        {
            public EventHandler Handler;
            public void OnClick(View v) => Handler?.Invoke(v, EventArgs.Empty);
        }
        sealed class LongClickDispatcher : Java.Lang.Object, IOnLongClickListener
        {
            public EventHandler<LongClickEventArgs> Handler;
            public bool OnLongClick(View v) { var e = new LongClickEventArgs(true); Handler?.Invoke(v, e); return e.Handled; }
        }
        sealed class TouchDispatcher : Java.Lang.Object, IOnTouchListener
        {
            public EventHandler<TouchEventArgs> Handler;
            public bool OnTouch(View v, MotionEvent e) { var a = new TouchEventArgs(true, e); Handler?.Invoke(v, a); return a.Handled; }
        }

        public interface IOnClickListener : IJavaObject { void OnClick(View v); }
        public interface IOnLongClickListener : IJavaObject { bool OnLongClick(View v); }
        public interface IOnTouchListener : IJavaObject { bool OnTouch(View v, MotionEvent e); }
        public interface IOnApplyWindowInsetsListener : IJavaObject { WindowInsets OnApplyWindowInsets(View v, WindowInsets insets); }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }
    }
}

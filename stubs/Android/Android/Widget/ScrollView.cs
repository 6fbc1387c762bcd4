// Stand-in of Android.Widget.ScrollView: a frame whose one child scrolls (nothing scrolls here).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

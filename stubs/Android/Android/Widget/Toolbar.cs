// Stand-in of Android.Widget.Toolbar: a bar with a title; set as the action bar it shows the activity's title.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            if (attrs is XmlAttributeSet a) { Title = a.GetText("title"); Subtitle = a.GetText("subtitle"); }
        }
        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Java.Lang.ICharSequence SubtitleFormatted { get => Subtitle == null ? null : new Java.Lang.String(Subtitle); set => Subtitle = value?.ToString(); }
        public void SetTitleTextColor(Android.Graphics.Color color) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(GravityFlags gravity) : base(WrapContent, WrapContent) { Gravity = gravity; }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; }
        }
    }
}

// Stand-in of AndroidX.AppCompat.Widget.Toolbar: a bar holding a title, a subtitle and an up button.
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public string Title { get; set; }
        public Java.Lang.ICharSequence SubtitleFormatted { get; set; }
        internal bool IsNavigationShown { get; set; }
        public void SetTitleTextColor(Android.Graphics.Color color) { }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int gravity) : base(WrapContent, WrapContent) { Gravity = gravity; }
            public int Gravity { get; set; }
        }
    }
}

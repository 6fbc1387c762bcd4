// Stand-in of AndroidX.AppCompat.Widget.AppCompatImageButton: an image button.
using Android.Content;
using Android.Util;

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatImageButton : global::Android.Widget.ImageButton
    {
        public AppCompatImageButton(Context context) : base(context) { }
        public AppCompatImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
}

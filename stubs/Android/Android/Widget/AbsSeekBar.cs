// Stand-in of Android.Widget.AbsSeekBar.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context) { }
        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

// Stand-in of Android.Widget.ProgressBar.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ProgressBar : View
    {
        int progress;
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            if (attrs is XmlAttributeSet a)
            {
                Max = int.TryParse(a.GetValue("max"), out var max) ? max : 100;
                progress = int.TryParse(a.GetValue("progress"), out var p) ? p : 0;
                Indeterminate = a.GetBool("indeterminate", false);
            }
        }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual int Max { get; set; } = 100;
        public virtual int Min { get; set; }
        public virtual bool Indeterminate { get; set; }
        public virtual int Progress
        {
            get => progress;
            set
            {
                value = Math.Clamp(value, Min, Math.Max(Min, Max));
                if (value == progress) return;
                progress = value;
                OnProgressRefresh(value);
            }
        }
        internal virtual void OnProgressRefresh(int value) { }
    }
}

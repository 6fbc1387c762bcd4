// Stand-in of Android.Widget.CompoundButton: a button with a checked state that a click toggles (clickable, as Android makes it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context) : base(context) { Clickable = true; }
        protected CompoundButton(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Clickable = true;
            if (attrs is XmlAttributeSet a) isChecked = a.GetBool("checked", false);
        }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public virtual void Toggle() => Checked = !Checked;
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }
}

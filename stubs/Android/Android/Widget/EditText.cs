// Stand-in of Android.Widget.EditText: text the user types (the host's `type` command sets it) and its selection.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        // New text leaves the caret at its end, as after typing.
        public override string Text
        {
            get => base.Text;
            set { SelectionStart = SelectionEnd = value?.Length ?? 0; base.Text = value; }
        }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public void SetSelection(int index) => SelectionStart = SelectionEnd = index;
    }
}

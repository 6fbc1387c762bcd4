// Stand-in of Android.Widget.GridView.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected GridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int ColumnWidth { get; private set; }
        public void SetColumnWidth(int columnWidth) => ColumnWidth = columnWidth;
    }
}

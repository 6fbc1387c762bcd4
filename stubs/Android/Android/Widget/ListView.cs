// Stand-in of Android.Widget.ListView: a list of rows with header and footer views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ListView : AbsListView
    {
        readonly List<View> headers = new List<View>(), footers = new List<View>();

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal override IList<View> Headers => headers;
        internal override IList<View> Footers => footers;
        public Android.Graphics.Drawables.Drawable OverscrollFooter { get; set; }
        public int HeaderViewsCount => headers.Count;
        public int FooterViewsCount => footers.Count;
        public void AddHeaderView(View v) { headers.Add(v); LayoutRows(); }
        public void AddFooterView(View v) { footers.Add(v); LayoutRows(); }
        public void AddFooterView(View v, Java.Lang.Object data, bool isSelectable) => AddFooterView(v);
        public bool RemoveHeaderView(View v) { bool r = headers.Remove(v); LayoutRows(); return r; }
        public bool RemoveFooterView(View v) { bool r = footers.Remove(v); LayoutRows(); return r; }
    }
}

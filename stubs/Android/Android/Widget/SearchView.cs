// Stand-in of Android.Widget.SearchView: a query text box (the host's `type` command sets the query).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SearchView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SearchView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Query { get; private set; } = "";
        public string QueryHint { get; set; }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, Query));
            if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, Query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }
        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }
}

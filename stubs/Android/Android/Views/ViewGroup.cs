// Stand-in of Android.Views.ViewGroup: holds child views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);
        public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);
        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
        public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (@params != null) child.LayoutParameters = @params;
            child.Parent = this;
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
        }
        public virtual void RemoveView(View view) { if (children.Remove(view)) view.Parent = null; }
        public virtual void RemoveViewAt(int index) => RemoveView(children[index]);
        public virtual void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }
        public virtual void BringChildToFront(View child) { if (children.Remove(child)) children.Add(child); }

        // Every child gets the insets this group leaves unconsumed.
        public override WindowInsets DispatchApplyWindowInsets(WindowInsets insets)
        {
            insets = base.DispatchApplyWindowInsets(insets);
            if (!insets.IsConsumed)
                foreach (var c in children.ToArray()) c.DispatchApplyWindowInsets(insets);
            return insets;
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in children.ToArray())
                if (c.FindViewTraversal(id) is View v) return v;
            return null;
        }
        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            if (base.FindViewWithTagTraversal(tag) is View self) return self;
            foreach (var c in children.ToArray())
                if (c.FindViewWithTagTraversal(tag) is View v) return v;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }
}

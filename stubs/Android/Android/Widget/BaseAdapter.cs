// Stand-in of Android.Widget.BaseAdapter: tells its observers (the list views) when its data changes.
using System;
using System.Collections.Generic;
using Android.Database;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;
        public virtual void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);
        public virtual void NotifyDataSetChanged() { foreach (var o in observers.ToArray()) o.OnChanged(); }
        public virtual void NotifyDataSetInvalidated() { foreach (var o in observers.ToArray()) o.OnInvalidated(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }
}

// Stand-in of Android.Widget.AbsListView: every row is laid out at once; its children are the adapter's row
// views, made again whenever the adapter tells of a change. Keeps the checked rows of a choice mode.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        IListAdapter adapter;
        readonly Observer observer;
        readonly HashSet<int> checkedPositions = new HashSet<int>();

        protected AbsListView(Context context) : base(context) { observer = new Observer(this); }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { observer = new Observer(this); ReadChoiceMode(attrs); }
        protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { observer = new Observer(this); ReadChoiceMode(attrs); }
        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { observer = new Observer(this); }

        public override IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.UnregisterDataSetObserver(observer);
                adapter = value;
                adapter?.RegisterDataSetObserver(observer);
                checkedPositions.Clear();
                LayoutRows();
            }
        }

        public override View EmptyView
        {
            get => base.EmptyView;
            set { base.EmptyView = value; if (value != null) value.Visibility = adapter == null || adapter.IsEmpty ? ViewStates.Visible : ViewStates.Gone; }
        }

        public virtual ChoiceMode ChoiceMode { get; set; }
        // android:choiceMode of a layout.
        void ReadChoiceMode(IAttributeSet attrs)
        {
            if (attrs is XmlAttributeSet a)
                ChoiceMode = a.GetValue("choiceMode") switch { "singleChoice" => ChoiceMode.Single, "multipleChoice" => ChoiceMode.Multiple, "multipleChoiceModal" => ChoiceMode.MultipleModal, _ => ChoiceMode.None };
        }
        public int CheckedItemCount => checkedPositions.Count;
        public int CheckedItemPosition => ChoiceMode == ChoiceMode.Single && checkedPositions.Count == 1 ? checkedPositions.First() : InvalidPosition;
        public bool IsItemChecked(int position) => checkedPositions.Contains(position);
        public SparseBooleanArray CheckedItemPositions { get { var a = new SparseBooleanArray(); foreach (var p in checkedPositions) a.Put(p, true); return a; } }
        public virtual void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None) return;
            if (value && ChoiceMode == ChoiceMode.MultipleModal && choiceActionMode == null && multiChoiceListener != null)
            {
                choiceActionMode = (Context as Android.App.Activity)?.StartActionMode(multiChoiceListener);
                if (choiceActionMode != null) choiceActionMode.Finished += () => { choiceActionMode = null; ClearChoices(); };
            }
            if (value && ChoiceMode == ChoiceMode.Single) checkedPositions.Clear();
            bool changed = value ? checkedPositions.Add(position) : checkedPositions.Remove(position);
            MarkRows();
            if (choiceActionMode != null && changed)
            {
                multiChoiceListener.OnItemCheckedStateChanged(choiceActionMode, position, adapter?.GetItemId(position - Headers.Count) ?? position, value);
                if (checkedPositions.Count == 0) choiceActionMode?.Finish();
            }
        }
        public void ClearChoices() { checkedPositions.Clear(); MarkRows(); }

        // In MultipleModal choice, a long press starts the action mode; while it is open, taps check rows.
        IMultiChoiceModeListener multiChoiceListener;
        ActionMode choiceActionMode;
        public void SetMultiChoiceModeListener(IMultiChoiceModeListener listener) => multiChoiceListener = listener;

        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.MultipleModal)
            {
                if (choiceActionMode != null) { SetItemChecked(position, !IsItemChecked(position)); return true; }
            }
            else if (ChoiceMode == ChoiceMode.Single) SetItemChecked(position, true);
            else if (ChoiceMode != ChoiceMode.None) SetItemChecked(position, !IsItemChecked(position));
            return base.PerformItemClick(view, position, id);
        }

        public override bool PerformItemLongClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.MultipleModal && choiceActionMode == null && multiChoiceListener != null)
            {
                SetItemChecked(position, true);
                return true;
            }
            return base.PerformItemLongClick(view, position, id);
        }

        public interface IMultiChoiceModeListener : ActionMode.ICallback
        {
            void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked);
        }

        // The rows are this view's children: the adapter's views, before them the headers and after them the footers.
        internal virtual IList<View> Headers => Array.Empty<View>();
        internal virtual IList<View> Footers => Array.Empty<View>();
        internal void LayoutRows()
        {
            RemoveAllViews();
            foreach (var h in Headers) AddView(h);
            if (adapter != null)
                for (int i = 0; i < adapter.Count; i++)
                {
                    var row = adapter.GetView(i, null, this);
                    if (row.Parent is ViewGroup p) p.RemoveView(row);
                    AddView(row);
                }
            foreach (var f in Footers) AddView(f);
            if (EmptyView != null) EmptyView.Visibility = adapter == null || adapter.IsEmpty ? ViewStates.Visible : ViewStates.Gone;
            MarkRows();
        }
        void MarkRows()
        {
            if (ChoiceMode == ChoiceMode.None) return;
            for (int i = 0; i < ChildCount; i++)
            {
                var row = GetChildAt(i);
                bool on = checkedPositions.Contains(i);
                row.Activated = on;
                if (row is CheckedTextView c) c.Checked = on;
            }
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        sealed class Observer : DataSetObserver
        {
            readonly AbsListView list;
            public Observer(AbsListView list) { this.list = list; }
            public override void OnChanged() => list.LayoutRows();
            public override void OnInvalidated() => list.LayoutRows();
        }
    }
}

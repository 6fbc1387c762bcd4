/*
 * Keeps list items in its own List<T> for Android list views, and subclasses supply the row views.
 * Each mutator changes the list and then calls NotifyDataSetChanged so that attached views
 * refresh.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

internal abstract class ItemListAdapter<T> : BaseAdapter<T>
{
    readonly Context context;
    protected Context HostContext => context;

    List<T> items;

    public ItemListAdapter(Context context)
    {
        if (context == null)
            throw new ArgumentNullException("context");

        this.context = context;
        items = new List<T>();
    }

    public ItemListAdapter(Context context, IEnumerable<T> items)
    {
        if (context == null)
            throw new ArgumentNullException("context");

        if (items == null)
            throw new ArgumentNullException("items");

        this.context = context;
        // Copies the sequence, so later changes to the caller's collection do not reach the
        // adapter.
        this.items = new List<T>(items);
    }

    public override T this[int position]
    {
        get { return items[position]; }
    }

    public override int Count
    {
        get { return items.Count; }
    }

    public override long GetItemId(int position)
    {
        // Ids are positions, so an item's id shifts when an earlier item is removed.
        return position;
    }

    public void AddItem(T o)
    {
        items.Add(o);
        NotifyDataSetChanged();
    }

    public void AddItems(IEnumerable<T> o)
    {
        items.AddRange(o);
        NotifyDataSetChanged();
    }

    public void RemoveItem(T o)
    {
        // Removes only the first equal item and changes nothing if none matches, but listeners are
        // still notified.
        items.Remove(o);
        NotifyDataSetChanged();
    }

    public void RemoveItemAt(int index)
    {
        items.RemoveAt(index);
        NotifyDataSetChanged();
    }
}

/*
 * Holds list-view items in an internal List<T> and exposes them through BaseAdapter's indexer and
 * count, while subclasses build the views. Context and HostContext return the same context. Every
 * add or remove notifies the attached views.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

internal abstract class ItemListAdapter<T> : BaseAdapter<T>
{
    readonly Context context;
    List<T> items;

    protected Context Context => context;

    // The other copy's name for the context (ItemListAdapter.Repeat.cs), which its callers use.
    protected Context HostContext => context;

    public ItemListAdapter(Context context)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        this.context = context;
        items = new List<T>();
    }

    public ItemListAdapter(Context context, IEnumerable<T> items)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));
        if (items == null) throw new ArgumentNullException(nameof(items));

        this.context = context;
        // Makes a copy, so the caller's sequence can change later without affecting the adapter.
        this.items = new List<T>(items);
    }

    public override T this[int position] => items[position];

    public override int Count => items.Count;

    /// <summary>
    /// Returns the position as the id, so ids are not stable across removals.
    /// </summary>
    public override long GetItemId(int position) => position;

    public void Add(T item)
    {
        items.Add(item);
        NotifyDataSetChanged();
    }

    public void AddRange(IEnumerable<T> range)
    {
        items.AddRange(range);
        NotifyDataSetChanged();
    }

    public void Remove(T item)
    {
        // Only the first equal item goes, and listeners are notified even when nothing was
        // removed.
        items.Remove(item);
        NotifyDataSetChanged();
    }

    public void RemoveAt(int index)
    {
        items.RemoveAt(index);
        NotifyDataSetChanged();
    }
}

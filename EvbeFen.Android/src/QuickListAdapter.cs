using Android.Content;
using Android.Views;
using Android.Widget;

namespace EvbeFen.Android
{
    /// <summary>
    /// Shows a fixed array of QuickListItem rows; the indexer returns the item at a position.
    /// </summary>
    public class QuickListAdapter : BaseAdapter<QuickListItem>
    {
        private readonly Context context;
        private readonly QuickListItem[] items;

        public QuickListAdapter(Context context, QuickListItem[] items)
        {
            this.context = context;
            this.items = items;
        }

        public override QuickListItem this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Length; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return items[position].CreateView(context);
        }
    }
}

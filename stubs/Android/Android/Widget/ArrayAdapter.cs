// Stand-in of Android.Widget.ArrayAdapter: one row per object, its text the object's ToString().
using System.Collections;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly int resource, textViewResourceId;
        readonly IList objects;

        public ArrayAdapter(Context context, int resource, IList objects) : this(context, resource, 0, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList objects)
        {
            this.context = context; this.resource = resource; this.textViewResourceId = textViewResourceId; this.objects = objects;
        }

        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => objects[position] as Java.Lang.Object ?? new Java.Lang.String(objects[position]?.ToString());
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            var text = textViewResourceId == 0 ? view as TextView : view.FindViewById<TextView>(textViewResourceId);
            text.Text = objects[position]?.ToString();
            return view;
        }
    }
}

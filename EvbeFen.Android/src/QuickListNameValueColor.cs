using Android.Content;
using Android.Graphics;
using Android.Views;

namespace EvbeFen.Android
{
    /// <summary>
    /// A name and value row whose value is drawn in the given colour.
    /// </summary>
    public class QuickListNameValueColor : QuickListItem
    {
        private readonly string name;
        private readonly string value;
        private readonly Color color;

        public QuickListNameValueColor(string name, string value, Color color, object tag) : base(tag)
        {
            this.name = name;
            this.value = value;
            this.color = color;
        }

        public override View CreateView(Context context)
        {
            return CreateRow(context, CreateTextView(context, name), CreateTextView(context, value, color));
        }
    }
}

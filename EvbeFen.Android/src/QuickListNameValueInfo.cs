using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace EvbeFen.Android
{
    /// <summary>
    /// A name and value row with an info button; the button raises infoClick with this item as sender.
    /// </summary>
    public class QuickListNameValueInfo : QuickListItem
    {
        private readonly string name;
        private readonly string value;
        private readonly EventHandler infoClick;

        public QuickListNameValueInfo(string name, string value, EventHandler infoClick, object tag) : base(tag)
        {
            this.name = name;
            this.value = value;
            this.infoClick = infoClick;
        }

        public override View CreateView(Context context)
        {
            Button info = new Button(context) { Text = "i" };
            info.Click += (sender, e) => infoClick?.Invoke(this, EventArgs.Empty);
            return CreateRow(context, CreateTextView(context, name), CreateTextView(context, value), info);
        }
    }
}

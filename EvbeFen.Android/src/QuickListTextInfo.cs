using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace EvbeFen.Android
{
    /// <summary>
    /// A text row with an info button; the button raises infoClick with this item as sender.
    /// </summary>
    public class QuickListTextInfo : QuickListItem
    {
        private readonly string text;
        private readonly EventHandler infoClick;

        public QuickListTextInfo(string text, EventHandler infoClick, object tag) : base(tag)
        {
            this.text = text;
            this.infoClick = infoClick;
        }

        public Color? Color { get; set; }

        public Typeface Typeface { get; set; }

        public override View CreateView(Context context)
        {
            Button info = new Button(context) { Text = "i" };
            info.Click += (sender, e) => infoClick?.Invoke(this, EventArgs.Empty);
            return CreateRow(context, CreateTextView(context, text, Color, Typeface), info);
        }
    }
}

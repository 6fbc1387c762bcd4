using Android.Content;
using Android.Graphics;
using Android.Views;

namespace EvbeFen.Android
{
    public class QuickListText : QuickListItem
    {
        private readonly string text;

        public QuickListText(string text, object Tag = null) : base(Tag)
        {
            this.text = text;
        }

        public Color? Color { get; set; }

        public Typeface Typeface { get; set; }

        public override View CreateView(Context context)
        {
            return CreateTextView(context, text, Color, Typeface);
        }
    }
}

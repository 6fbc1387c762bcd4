using Android.Content;
using Android.Views;

namespace EvbeFen.Android
{
    /// <summary>
    /// An image and text row, as QuickListImageText; given a description, the row shows it after
    /// its text and its text is its tag.
    /// </summary>
    public class QuickListImageTextLarge : QuickListImageText
    {
        private readonly string description;

        public QuickListImageTextLarge(int imageResourceId, string text, object tag) : base(imageResourceId, text, tag)
        {
        }

        public QuickListImageTextLarge(int imageResourceId, string text, string description) : base(imageResourceId, text, text)
        {
            this.description = description;
        }

        public QuickListImageTextLarge(int imageResourceId, int tintAttribute, string text, object tag) : base(imageResourceId, tintAttribute, text, tag)
        {
        }

        public override View CreateView(Context context)
        {
            View row = base.CreateView(context);
            if (description != null)
                ((ViewGroup)row).AddView(CreateTextView(context, description));
            return row;
        }
    }
}

using Android.Content;
using Android.Views;

namespace EvbeFen.Android
{
    /// <summary>
    /// An image and text row; the image is tinted with the colour of tintAttribute when one is given.
    /// </summary>
    public class QuickListImageText : QuickListItem
    {
        private readonly int imageResourceId;
        private readonly int tintAttribute;
        private readonly string text;

        public QuickListImageText(int imageResourceId, string text, object tag) : this(imageResourceId, 0, text, tag)
        {
        }

        public QuickListImageText(int imageResourceId, int tintAttribute, string text, object tag) : base(tag)
        {
            this.imageResourceId = imageResourceId;
            this.tintAttribute = tintAttribute;
            this.text = text;
        }

        public override View CreateView(Context context)
        {
            return CreateRow(context, CreateImageView(context, imageResourceId, tintAttribute), CreateTextView(context, text));
        }
    }
}

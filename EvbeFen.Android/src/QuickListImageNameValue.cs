using Android.Content;
using Android.Graphics;
using Android.Views;

namespace EvbeFen.Android
{
    /// <summary>
    /// An image, name and value row; the image is tinted with the colour of tintAttribute when one is
    /// given, and the name and value are drawn in NameColor and ValueColor.
    /// </summary>
    public class QuickListImageNameValue : QuickListItem
    {
        private readonly int imageResourceId;
        private readonly int tintAttribute;
        private readonly string name;
        private readonly string value;

        public QuickListImageNameValue(int imageResourceId, string name, string value, object tag) : this(imageResourceId, 0, name, value, tag)
        {
        }

        public QuickListImageNameValue(int imageResourceId, int tintAttribute, string name, string value, object tag) : base(tag)
        {
            this.imageResourceId = imageResourceId;
            this.tintAttribute = tintAttribute;
            this.name = name;
            this.value = value;
        }

        public Color? NameColor { get; set; }

        public Color? ValueColor { get; set; }

        public override View CreateView(Context context)
        {
            return CreateRow(context, CreateImageView(context, imageResourceId, tintAttribute), CreateTextView(context, name, NameColor), CreateTextView(context, value, ValueColor));
        }
    }
}

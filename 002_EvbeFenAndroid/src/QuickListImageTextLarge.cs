namespace EvbeFen.Android
{
    /// <summary>
    /// An image and text row, as QuickListImageText.
    /// </summary>
    public class QuickListImageTextLarge : QuickListImageText
    {
        public QuickListImageTextLarge(int imageResourceId, string text, object tag) : base(imageResourceId, text, tag)
        {
        }

        public QuickListImageTextLarge(int imageResourceId, int tintAttribute, string text, object tag) : base(imageResourceId, tintAttribute, text, tag)
        {
        }
    }
}

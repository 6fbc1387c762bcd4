namespace EvbeFen.Android
{
    /// <summary>
    /// A text row, as QuickListText.
    /// </summary>
    public class QuickListTextLarge : QuickListText
    {
        public QuickListTextLarge(string text, object tag) : base(text, tag)
        {
        }
    }
}

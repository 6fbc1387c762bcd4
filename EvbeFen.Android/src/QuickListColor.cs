using Android.Content;
using Android.Graphics;
using Android.Views;

namespace EvbeFen.Android
{
    /// <summary>
    /// A name row with a swatch of the colour.
    /// </summary>
    public class QuickListColor : QuickListItem
    {
        private readonly string name;
        private readonly Color color;

        public QuickListColor(string name, Color color, object tag = null) : base(tag)
        {
            this.name = name;
            this.color = color;
        }

        public override View CreateView(Context context)
        {
            View swatch = new View(context);
            swatch.SetBackgroundColor(color);
            return CreateRow(context, CreateTextView(context, name), swatch);
        }
    }
}

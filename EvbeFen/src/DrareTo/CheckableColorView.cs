using Android.Content;
using Android.Graphics;

namespace DrareTo
{
    /// <summary>
    /// A swatch of the colour pickers: shows its Color, an optional Text over it, and is checked when
    /// it is the chosen colour (a grid in single choice checks its row).
    /// </summary>
    internal class CheckableColorView : Android.Widget.CheckedTextView
    {
        Color color;

        public CheckableColorView(Context context) : base(context)
        {
        }

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                SetBackgroundColor(value);
            }
        }
    }
}

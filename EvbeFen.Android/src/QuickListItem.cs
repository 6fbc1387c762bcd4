using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace EvbeFen.Android
{
    /// <summary>
    /// One row of a QuickListAdapter. Tag is what the screen reads back when the row is picked.
    /// </summary>
    public abstract class QuickListItem
    {
        protected QuickListItem(object tag)
        {
            Tag = tag;
        }

        public object Tag { get; set; }

        public abstract View CreateView(Context context);

        /// <summary>
        /// With no colour or typeface, the text keeps the theme's own.
        /// </summary>
        protected static TextView CreateTextView(Context context, string text, Color? color = null, Typeface typeface = null)
        {
            TextView textView = new TextView(context) { Text = text, Typeface = typeface };
            if (color.HasValue)
                textView.SetTextColor(color.Value);
            return textView;
        }

        /// <summary>
        /// A tint attribute of 0 leaves the image as it is; otherwise the image is tinted with the
        /// colour that the attribute resolves to in the context's theme.
        /// </summary>
        protected static ImageView CreateImageView(Context context, int imageResourceId, int tintAttribute)
        {
            ImageView imageView = new ImageView(context);
            imageView.SetImageResource(imageResourceId);
            TypedValue value = new TypedValue();
            if (tintAttribute != 0 && context.Theme.ResolveAttribute(tintAttribute, value, true))
                imageView.SetColorFilter(new Color(value.Data));
            return imageView;
        }

        protected static LinearLayout CreateRow(Context context, params View[] views)
        {
            LinearLayout row = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            foreach (View view in views)
                row.AddView(view);
            return row;
        }
    }
}

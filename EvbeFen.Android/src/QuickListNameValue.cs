using Android.Content;
using Android.Graphics;
using Android.Views;

namespace EvbeFen.Android
{
    public class QuickListNameValue : QuickListItem
    {
        private readonly string name;

        public QuickListNameValue(string name, string value, object tag = null) : base(tag)
        {
            this.name = name;
            Value = value;
        }

        public string Value { get; set; }

        public Color? NameColor { get; set; }

        public Typeface NameTypeface { get; set; }

        public Color? ValueColor { get; set; }

        public override View CreateView(Context context)
        {
            return CreateRow(context, CreateTextView(context, name, NameColor, NameTypeface), CreateTextView(context, Value, ValueColor));
        }
    }
}

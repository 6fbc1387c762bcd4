using Android.Content;
using Android.Views;

namespace EvbeFen.Android
{
    public class QuickListNameValue : QuickListItem
    {
        private readonly string name;

        public QuickListNameValue(string name, string value, object tag) : base(tag)
        {
            this.name = name;
            Value = value;
        }

        public string Value { get; set; }

        public override View CreateView(Context context)
        {
            return CreateRow(context, CreateTextView(context, name), CreateTextView(context, Value));
        }
    }
}

using Android.Content;
using Android.Views;

namespace EvbeFen.Android
{
    public class QuickListText : QuickListItem
    {
        private readonly string text;

        public QuickListText(string text, object Tag) : base(Tag)
        {
            this.text = text;
        }

        public override View CreateView(Context context)
        {
            return CreateTextView(context, text);
        }
    }
}

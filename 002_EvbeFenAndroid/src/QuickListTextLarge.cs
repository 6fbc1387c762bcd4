using Android.Content;
using Android.Views;

namespace EvbeFen.Android
{
    public class QuickListTextLarge : QuickListItem
    {
        private readonly string text;

        public QuickListTextLarge(string text, object tag) : base(tag)
        {
            this.text = text;
        }

        public override View CreateView(Context context)
        {
            return CreateTextView(context, text);
        }
    }
}

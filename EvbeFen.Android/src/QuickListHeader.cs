using Android.Content;
using Android.Views;

namespace EvbeFen.Android
{
    public class QuickListHeader : QuickListItem
    {
        private readonly string text;

        public QuickListHeader(string text) : base(null)
        {
            this.text = text;
        }

        public override View CreateView(Context context)
        {
            return CreateTextView(context, text);
        }
    }
}

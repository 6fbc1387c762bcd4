using Android.Content;
using Android.Views;

namespace EvbeFen.Android
{
    public class QuickListSpacer : QuickListItem
    {
        public QuickListSpacer() : base(null)
        {
        }

        public override View CreateView(Context context)
        {
            return new View(context);
        }
    }
}

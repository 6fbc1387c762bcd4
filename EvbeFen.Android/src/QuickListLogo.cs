using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace EvbeFen.Android
{
    public class QuickListLogo : QuickListItem
    {
        private readonly Bitmap logo;

        public QuickListLogo(Bitmap logo) : base(null)
        {
            this.logo = logo;
        }

        public override View CreateView(Context context)
        {
            ImageView imageView = new ImageView(context);
            imageView.SetImageBitmap(logo);
            return imageView;
        }
    }
}

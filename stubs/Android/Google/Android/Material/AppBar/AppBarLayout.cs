// Stand-in of Google.Android.Material.AppBar.AppBarLayout: a vertical LinearLayout holding the toolbar.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Google.Android.Material.AppBar
{
    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
    }
}

// Stand-in of Google.Android.Material.AppBar.MaterialToolbar: an AppCompat toolbar.
using Android.Content;

namespace Google.Android.Material.AppBar
{
    public class MaterialToolbar : AndroidX.AppCompat.Widget.Toolbar
    {
        public MaterialToolbar(Context context) : base(context) { }
    }
}

// Stand-in of Google.Android.Material.Button.MaterialButton: a plain button.
using Android.Content;
using Android.Util;

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context) : base(context) { }
        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

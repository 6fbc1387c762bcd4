// Stand-in of Google.Android.Material.MaterialSwitch.MaterialSwitch: a switch with its label.
using Android.Content;
using Android.Util;

namespace Google.Android.Material.MaterialSwitch
{
    public class MaterialSwitch : global::Android.Widget.Switch
    {
        public MaterialSwitch(Context context) : base(context) { }
        public MaterialSwitch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

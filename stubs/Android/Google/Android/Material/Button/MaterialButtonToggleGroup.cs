// Stand-in of Google.Android.Material.Button.MaterialButtonToggleGroup: a row of buttons of which one is checked.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Google.Android.Material.Button
{
    public class MaterialButtonToggleGroup : LinearLayout
    {
        public MaterialButtonToggleGroup(Context context) : base(context) { }
        public MaterialButtonToggleGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CheckedButtonId { get; private set; } = NoId;

        public void Check(int id)
        {
            CheckedButtonId = id;
            for (int i = 0; i < ChildCount; i++)
                GetChildAt(i).Activated = GetChildAt(i).Id == id;
        }
    }
}

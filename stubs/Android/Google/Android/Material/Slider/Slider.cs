// Stand-in of Google.Android.Material.Slider.Slider: holds a value and tells the listeners when it changes.
using Android.Content;
using Android.Util;

namespace Google.Android.Material.Slider
{
    public class Slider : BaseSlider
    {
        float value;

        public Slider(Context context) : base(context) { }
        public Slider(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public float Value { get => value; set => SetValue(value, false); }

        // Not in Android: a user's drag of the thumb to a value (for the host's `type` command on a slider).
        public void DragTo(float newValue) => SetValue(newValue, true);

        void SetValue(float newValue, bool fromUser)
        {
            if (newValue == value) return;
            value = newValue;
            NotifyValueChange(newValue, fromUser);
        }
    }
}

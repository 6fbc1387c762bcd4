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

        // fromUser is true when the user moved the thumb (the host's input).
        internal void SetValue(float newValue, bool fromUser)
        {
            if (newValue == value) return;
            value = newValue;
            NotifyValueChange(newValue, fromUser);
        }
    }
}

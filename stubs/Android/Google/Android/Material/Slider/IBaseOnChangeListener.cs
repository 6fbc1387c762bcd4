// Stand-in of Google.Android.Material.Slider.IBaseOnChangeListener: told of each value change of a slider.
using Android.Runtime;

namespace Google.Android.Material.Slider
{
    public interface IBaseOnChangeListener : IJavaObject
    {
        void OnValueChange(Java.Lang.Object slider, float value, bool fromUser);
    }
}

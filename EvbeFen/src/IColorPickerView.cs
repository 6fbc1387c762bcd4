using Google.Android.Material.Slider;

/// <summary>
/// Receives the value changes of the sliders attached through SliderExtensions.AddValueChangeListener.
/// </summary>
interface IColorPickerView
{
    void OnSliderValueChanged(Slider slider, float value, bool fromUser);
}

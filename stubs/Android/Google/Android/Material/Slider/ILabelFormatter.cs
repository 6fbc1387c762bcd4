// Stand-in of Google.Android.Material.Slider.ILabelFormatter: the text a slider shows for a value.
namespace Google.Android.Material.Slider
{
    public interface ILabelFormatter : global::Android.Runtime.IJavaObject
    {
        string GetFormattedValue(float value);
    }
}

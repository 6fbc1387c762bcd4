// Stand-in of Android.Views.SoftInput (soft keyboard mode).
namespace Android.Views
{
    [System.Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustResize = 16,
        AdjustPan = 32,
    }
}

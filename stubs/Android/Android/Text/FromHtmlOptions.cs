// Stand-in of Android.Text.FromHtmlOptions.
namespace Android.Text
{
    [System.Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63,
    }
}

/// <summary>
/// Converts an Android graphics color to an OxyPlot color, copying each channel unchanged.
/// </summary>
internal static class ColorExtensions
{
    public static OxyPlot.OxyColor ToOxyColor(this Android.Graphics.Color color)
    {
        // FromArgb takes alpha first, then red, green and blue.
        return OxyPlot.OxyColor.FromArgb(color.A, color.R, color.G, color.B);
    }
}

/// <summary>
/// Converts an Android color to an OxyPlot color, copying the alpha and RGB channels one to one.
/// </summary>
internal static class ColorExtensions
{
    public static OxyPlot.OxyColor ToOxyColor(this Android.Graphics.Color color)
    {
        return OxyPlot.OxyColor.FromArgb(color.A, color.R, color.G, color.B);
    }
}

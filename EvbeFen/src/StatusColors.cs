/*
 * Defines the RGB colours used for success (green) and error (red) states.
 */
using Android.Graphics;

internal static class StatusColors
{
    public static Color SuccessColor => passColor;
    public static Color ErrorColor => failColor;

    static readonly Color passColor = new Color(0, 150, 52);
    static readonly Color failColor = new Color(229, 53, 44);
}

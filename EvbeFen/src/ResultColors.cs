/*
 * Fixed RGB colors for success and error results, exposed as read-only properties.
 */
using Android.Graphics;

internal static class ResultColors
{
    public static Color SuccessColor => successColor;

    public static Color ErrorColor => errorColor;

    static readonly Color successColor = new Color(0, 150, 52);
    static readonly Color errorColor = new Color(229, 53, 44);
}

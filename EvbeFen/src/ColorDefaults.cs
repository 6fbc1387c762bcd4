using Android.Graphics;

/// <summary>
/// Dashboard colours used where neither the widget nor the dashboard sets one; several names stand
/// for the same colour.
/// </summary>
internal static class ColorDefaults
{
    public static readonly Color Background = Color.White;
    public static readonly Color TitleText = Color.Black;
    public static readonly Color ValueText = Color.Black;
    public static readonly Color UnitText = Color.Black;
    public static readonly Color BarTrack = Color.Gray;
    public static readonly Color BarFill = Color.Black;
    public static readonly Color Alarm = Color.Red;
    public static readonly Color WarmingUp = Color.Blue;
    public static readonly Color ChartAreaBackground = Color.White;
    public static readonly Color ChartAxes = Color.Gray;
    public static readonly Color ChartChannel = Color.Blue;
    public static readonly Color StartColor = Color.Green;
    public static readonly Color StopColor = Color.Red;
    public static readonly Color DisabledColor = Color.Gray;
    public static readonly Color EnabledColor = Color.Green;

    public static Color NormalTitleText => TitleText;
    public static Color NormalValueText => ValueText;
    public static Color NormalUnitText => UnitText;
    public static Color NormalBarTrack => BarTrack;
    public static Color NormalBarFill => BarFill;
    public static Color Default => ChartChannel;
    public static Color StartButton => StartColor;
    public static Color StopButton => StopColor;
    public static Color DisabledButton => DisabledColor;
    public static Color Disabled => DisabledColor;
    public static Color Enabled => EnabledColor;
}

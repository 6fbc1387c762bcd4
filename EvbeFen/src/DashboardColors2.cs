/*
 * Converts colour strings from dashboard formatting settings into Android colours and applies them
 * to the dashboard widget views. Most Apply methods first combine the shared DashboardColors with
 * a widget's own colours through LogParamHelpers. They then pass each resulting string to
 * ParseColor, whose second argument is a ThemeColorSet colour used when the string is null.
 * FormatColor writes the hex form that ParseColor reads back, so stored colours can round-trip.
 * The two button methods build ColorStateLists and pick black or white text through
 * GetContrastColor.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using DrareTo;

internal static class DashboardColors2
{
    /// <summary>
    /// Keeps null as null so callers can tell an unset colour from a set one. The Color.Black
    /// default passed below is never returned, because ParseColor only falls back when its value is
    /// null.
    /// </summary>
    public static Color? ParseOptionalColor(string? value)
    {
        if (value == null)
            return null;

        return ParseColor(value, Color.Black);
    }

    /// <summary>
    /// Returns defaultColor only for a null value; a malformed non-null string throws instead of
    /// falling back.
    /// </summary>
    public static Color ParseColor(string? value, Color defaultColor)
    {
        if (value == null)
            return defaultColor;

        // Hex digits are accepted with or without the leading '#' that FormatColor writes; a null
        // value returns the default, while any other length, including an empty string, throws.
        if (value.StartsWith("#"))
            value = value.Substring(1);
        if (value.Length != 6 && value.Length != 8)
            throw new ArgumentException("Expected hex formatted value RRGGBBAA or RRGGBB", nameof(value));

        // Each pair of characters is read as one byte in base 16, in either letter case; a pair
        // that is not hex makes byte.Parse throw a FormatException.
        var r = byte.Parse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        var g = byte.Parse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        var b = byte.Parse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        // Example: "#FF800080" becomes "FF800080", giving r=255, g=128, b=0, a=128. A six-digit
        // value such as "1A2B3C" gets a=255, fully opaque.
        var a = (value.Length == 8)
            ? byte.Parse(value.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)
            : byte.MaxValue;

        return new Color(r, g, b, a);
    }

    public static string? FormatOptionalColor(Color? value)
    {
        // Mirrors ParseOptionalColor, so an unset colour stays unset after formatting.
        return (value == null) ? (string?)null : value.Value.FormatColor();
    }

    public static string FormatColor(this Color color)
    {
        // The alpha pair is dropped when it is fully opaque. For example, (255,128,0,255) gives
        // "#FF8000", and ParseColor turns that back into alpha 255, so the round trip keeps the
        // same colour. Digits are always upper-case.
        return color.A != 255
            ? $"#{color.R:X2}{color.G:X2}{color.B:X2}{color.A:X2}"
            : $"#{color.R:X2}{color.G:X2}{color.B:X2}";
    }

    public static void ApplyBackgroundColor(this View view, DashboardColors formatting, ThemeColorSet colorScheme)
    {
        // A null Background setting falls back to the theme's BackgroundColor.
        view.Background = new ColorDrawable(ParseColor(formatting.Background, colorScheme.BackgroundColor));
    }

    public static void ApplyTextWidgetColors(this DashboardTextWidgetView view, TextColors customFormatting,
        DashboardColors commonFormatting, ThemeColorSet colorScheme)
    {
        // Any property left null in the merged result falls back to the theme colour named in the
        // matching ParseColor call below.
        var formatting = LogParamHelpers.MergeTextStyle(commonFormatting, customFormatting);

        view.WarmingUpColor = ParseColor(formatting.WarmingUp, colorScheme.LinkColor);
        view.AlarmColor = ParseColor(formatting.Alarm, colorScheme.HighlightColor);
        view.NormalValueTextColor = ParseColor(formatting.NormalValueText, colorScheme.StrongTextColor);
        view.NormalUnitTextColor = ParseColor(formatting.NormalUnitText, colorScheme.SubtleTextColor);
        view.NormalTitleTextColor = ParseColor(formatting.NormalTitleText, colorScheme.MutedTextColor);
    }

    public static void ApplySecondaryTextWidgetColors(this DashboardTextWidgetView view, TextDigColors customFormatting,
        DashboardColors commonFormatting, ThemeColorSet colorScheme)
    {
        // Sets the same five colours from the same theme fallbacks as ApplyTextWidgetColors, but
        // merges a TextDigColors value through MergeValueStyle.
        var formatting = LogParamHelpers.MergeValueStyle(commonFormatting, customFormatting);

        view.NormalUnitTextColor = ParseColor(formatting.NormalUnitText, colorScheme.SubtleTextColor);
        view.NormalTitleTextColor = ParseColor(formatting.NormalTitleText, colorScheme.MutedTextColor);
        view.NormalValueTextColor = ParseColor(formatting.NormalValueText, colorScheme.StrongTextColor);
        view.WarmingUpColor = ParseColor(formatting.WarmingUp, colorScheme.LinkColor);
        view.AlarmColor = ParseColor(formatting.Alarm, colorScheme.HighlightColor);
    }

    public static void ApplyBarWidgetColors(this DashboardBarWidgetView view, BarInstrumentColors customFormatting,
        DashboardColors commonFormatting, ThemeColorSet colorScheme)
    {
        // Bar widgets add fill and track colours, falling back to BrandColor and PanelColor, on
        // top of the text and alarm colours.
        var formatting = LogParamHelpers.MergeBarStyle(commonFormatting, customFormatting);

        view.NormalTitleTextColor = ParseColor(formatting.NormalTitleText, colorScheme.MutedTextColor);
        view.NormalBarFillColor = ParseColor(formatting.NormalBarFill, colorScheme.BrandColor);
        view.NormalUnitTextColor = ParseColor(formatting.NormalUnitText, colorScheme.SubtleTextColor);
        view.AlarmColor = ParseColor(formatting.Alarm, colorScheme.HighlightColor);
        view.NormalBarTrackColor = ParseColor(formatting.NormalBarTrack, colorScheme.PanelColor);
        view.NormalValueTextColor = ParseColor(formatting.NormalValueText, colorScheme.StrongTextColor);
        view.WarmingUpColor = ParseColor(formatting.WarmingUp, colorScheme.LinkColor);
    }

    public static void ApplyChartWidgetColors(this DashboardChartWidgetView view, ChartColors customFormatting,
        DashboardColors commonFormatting, ThemeColorSet colorScheme)
    {
        // Only axes, chart-area background and title colours are set here; the chart view's other
        // colours are left unchanged.
        var formatting = LogParamHelpers.MergeChartStyle(commonFormatting, customFormatting);

        view.ChartAxesColor = ParseColor(formatting.ChartAxes, colorScheme.DividerColor);
        view.ChartAreaBackgroundColor = ParseColor(formatting.ChartAreaBackground, colorScheme.SurfaceColor);
        view.NormalTitleTextColor = ParseColor(formatting.NormalTitleText, colorScheme.MutedTextColor);
    }

    public static void ApplyGaugeWidgetColors(this DashboardGaugeWidgetView view, GaugeColors customFormatting,
        DashboardColors commonFormatting, ThemeColorSet colorScheme)
    {
        var formatting = LogParamHelpers.MergeGaugeStyle(commonFormatting, customFormatting);

        view.NormalTitleTextColor = ParseColor(formatting.NormalTitleText, colorScheme.MutedTextColor);
        view.NormalValueTextColor = ParseColor(formatting.NormalValueText, colorScheme.StrongTextColor);
        view.AlarmColor = ParseColor(formatting.Alarm, colorScheme.HighlightColor);
        view.NormalBarTrackColor = ParseColor(formatting.NormalBarTrack, colorScheme.PanelColor);
        view.WarmingUpColor = ParseColor(formatting.WarmingUp, colorScheme.LinkColor);
        view.NormalUnitTextColor = ParseColor(formatting.NormalUnitText, colorScheme.SubtleTextColor);
        view.NormalBarFillColor = ParseColor(formatting.NormalBarFill, colorScheme.BrandColor);
    }

    public static void ApplyLedWidgetColors(this DashboardLedWidgetView view, LedColors customFormatting,
        DashboardColors commonFormatting, ThemeColorSet colorScheme)
    {
        var formatting = LogParamHelpers.MergeTitleStyle(commonFormatting, customFormatting);

        // The off colour always comes from the theme and ignores both formatting objects.
        view.LedOffColor = colorScheme.InputBackgroundColor;
        view.NormalTitleTextColor = ParseColor(formatting.NormalTitleText, colorScheme.MutedTextColor);
    }

    public static void ApplyButtonWidgetColors(this DashboardButtonWidgetView view, GradientColors customFormatting,
        DashboardColors commonFormatting, ThemeColorSet colorScheme)
    {
        // On API level 21 and below the method returns at once, so the view keeps whatever tint
        // and text colours it already had.
        if ((int)Build.VERSION.SdkInt <= 21)
            return;

        // Only customFormatting and the theme are read here; commonFormatting is accepted but not
        // used.
        var enabledColor = ParseColor(customFormatting.StartColor, colorScheme.FocusColor);
        var stopColor = ParseColor(customFormatting.StopColor, colorScheme.HighlightAltColor);
        var disabledColor = ParseColor(customFormatting.DisabledColor, colorScheme.PlaceholderColor);

        // A ColorStateList picks the first state set that matches, and a negated attribute means
        // that state must be absent. An enabled, activated button shows stopColor; an enabled
        // button that is not activated shows enabledColor; a disabled button shows disabledColor
        // whatever its activation.
        var states = new [] {
            new [] { global::Android.Resource.Attribute.StateEnabled, -global::Android.Resource.Attribute.StateActivated },
            new [] { global::Android.Resource.Attribute.StateEnabled, global::Android.Resource.Attribute.StateActivated },
            new [] { -global::Android.Resource.Attribute.StateEnabled },
        };
        // These entries must stay in the same order as states, index by index. Each Color converts
        // implicitly to its packed int form.
        var colors = new int[]
        {
            enabledColor, stopColor, disabledColor
        };
        var textColors = new int[]
        {
            enabledColor.GetContrastColor(),
            stopColor.GetContrastColor(),
            disabledColor.GetContrastColor(),
        };

        view.BackgroundTintList = new ColorStateList(states, colors);
        view.TextColors = new ColorStateList(states, textColors);
    }

    public static void ApplyButtonWidgetStateColors(this DashboardButtonWidgetView view, ToggleColors customFormatting,
        DashboardColors commonFormatting, ThemeColorSet colorScheme)
    {
        if ((int)Build.VERSION.SdkInt <= 21)
            return;

        var enabledColor = ParseColor(customFormatting.EnabledColor, colorScheme.FocusColor);
        var disabledColor = ParseColor(customFormatting.DisabledColor, colorScheme.PlaceholderColor);

        // With only two state sets, activation has no effect on this button's colours, unlike
        // ApplyButtonWidgetColors.
        var states = new[] {
            new[] { global::Android.Resource.Attribute.StateEnabled },
            new[] { -global::Android.Resource.Attribute.StateEnabled },
        };
        var backgroundColors = new int[] {
            enabledColor, disabledColor
        };
        var textColors = new int[] {
            enabledColor.GetContrastColor(),
            disabledColor.GetContrastColor(),
        };

        view.BackgroundTintList = new ColorStateList(states, backgroundColors);
        view.TextColors = new ColorStateList(states, textColors);
    }

    /// <summary>
    /// Uses the HSB brightness, which is the largest channel divided by 255. For example, navy
    /// (0,0,128) gives about 0.502, so the text is black, while (0,0,127) gives about 0.498, so the
    /// text is white.
    /// </summary>
    private static Color GetContrastColor(this Color baseColor)
    {
        return baseColor.GetBrightness() >= 0.5 ? Color.Black : Color.White;
    }
}

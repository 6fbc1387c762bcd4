/// <summary>
/// Maps a ThemeKind to a newly created ThemeColorSet on each call. The two light variants here
/// change only the style, the icon resource and the accent color, whose RGB parts each run from 0
/// to 255.
/// </summary>
class BlueTheme : LightThemeColors
{
    public override int StyleResourceId => Resource.Style.BlueTheme;
    public override int IconResourceId => 2131165343;

    protected override Android.Graphics.Color AccentColor => new Android.Graphics.Color(0, 127, 254);
}

class NavyTheme : LightThemeColors
{
    public override int StyleResourceId => Resource.Style.NavyTheme;
    public override int IconResourceId => Resource.Id.ButtonPollContinuous;

    protected override Android.Graphics.Color AccentColor => new Android.Graphics.Color(20, 56, 109);
}

static class ThemeFactory
{
    /// <summary>
    /// Any kind without a case, Default included, falls back to LightThemeDefault.
    /// </summary>
    internal static ThemeColorSet CreateTheme(ThemeKind kind)
    {
        switch (kind)
        {
            case ThemeKind.DarkYellow: return new DarkYellowTheme();
            case ThemeKind.DarkWhite: return new DarkWhiteTheme();
            case ThemeKind.DarkGreen: return new DarkGreenTheme();
            case ThemeKind.DarkBlue: return new DarkBlueTheme();
            case ThemeKind.Blue: return new BlueTheme();
            case ThemeKind.Navy: return new NavyTheme();
            default: return new LightThemeDefault();
        }

    }
}

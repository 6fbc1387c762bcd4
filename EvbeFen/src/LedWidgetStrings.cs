/// <summary>
/// Texts of the generation-B LED widget settings screen; PARAMETER, TITLE and COLOURS are also the tags
/// its rows are matched by.
/// </summary>
internal static class LedWidgetStrings
{
    public const string NULL = "(none)";
    public const string PARAMETER = "PARAMETER";
    public const string ADDITIONAL_OPTIONS = "Additional options";
    public const string TITLE = "TITLE";
    public const string COLOURS = "COLOURS";
    public const string THRESHOLDS_HELP = "Thresholds";
    public const string THRESHOLDS_HELP_LINK = null;
}

/// <summary>
/// Texts and the colours row's tag of the generation-B start/stop button settings screen.
/// </summary>
internal static class Static
{
    public const string DwTextDashboardColours = "Dashboard colours";
    public const string DwDashboardColoursTag = "DashboardColours";
    public const string DwStrDarkMode = "Start/Stop";
}

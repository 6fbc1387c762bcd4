/// <summary>
/// The app's resource strings that the generation-B screens read by name.
/// </summary>
internal static class AppResources
{
    internal static string btn_cancel => "Cancel";
    internal static string btn_check_for_update => "Check for update";
    internal static string msg_list_refresh => "The list was refreshed.";
    internal static string msg_list_not_refreshed => "The list was not refreshed.";
    internal static string msg_last_refresh_unknown => "Last refresh: unknown";
}

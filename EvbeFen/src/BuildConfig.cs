/// <summary>
/// The "My files" list's fixed values: each row's id (its tag, which the click handler matches)
/// and each folder's title.
/// </summary>
internal static class BuildConfig
{
    public const string sIdMyFilesDownloaded = "myFilesDownloaded";
    public const string sIdMyFilesOriginal = "myFilesOriginal";
    public const string sIdMyFilesModified = "myFilesModified";
    public const string sIdMyFilesDashboards = "myFilesDashboards";
    public const string sIdMyFilesLogs = "myFilesLogs";
    public const string sIdMyFilesBenchMaps = "myFilesBenchMaps";
    public const string sIdMyFilesMaps = "myFilesMaps";

    public const string sMyFilesFolder = "Data logs";
    public const string sDeviceDownloadsPath = "Data logs";
    public const string sMyOriginalFilesFolderFullName = "Performance results";
    public const string sMyModifiedFilesFolderFullName = "Trouble codes";
    public const string sMyDashboardsFolderFullName = "Dashboards";
    public const string sMyLoggerFilesFolderFullName = "Flash files";
    public const string sMyMapFilesFolderFullName = "ROM dumps";
    public const string sMyBenchFilesFolderFullName = "Programming logs";
}

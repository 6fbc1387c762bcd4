namespace Epf.App
{
    /// <summary>
    /// The texts the widget settings pages take by name (title, dialog buttons, rows).
    /// </summary>
    internal static class TextResources
    {
        public const string Dialog_Ok = "OK";
        public const string Dialog_Cancel = "Cancel";
        public const string TabbedDashboard_DashboardTab = "Dashboard";
        public const string Map_CalibrationMap = "Calibration Map";
        public const string Time_Date = "Date";
    }
}

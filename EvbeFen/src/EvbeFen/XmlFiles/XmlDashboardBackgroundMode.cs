global using BackgroundMode = EvbeFen.XmlFiles.XmlDashboardBackgroundMode;

namespace EvbeFen.XmlFiles
{
    /// <summary>
    /// How the background of a dashboard is applied.
    /// </summary>
    public enum XmlDashboardBackgroundMode
    {
        /// <summary>
        /// Zero is the default, so an unset mode means one shared background.
        /// </summary>
        Single = 0,
        ForEachPage = 1,
    }
}

global using EditMode = EvbeFen.XmlFiles.XmlDashboardOrientation;

namespace EvbeFen.XmlFiles
{
    /// <summary>
    /// The orientation a dashboard is laid out for.
    /// </summary>
    public enum XmlDashboardOrientation
    {
        /// <summary>
        /// Zero is the default, so an unset orientation means portrait.
        /// </summary>
        Portrait = 0,
        Landscape = 1,
    }
}

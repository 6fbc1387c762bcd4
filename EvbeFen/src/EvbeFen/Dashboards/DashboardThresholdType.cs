global using ThresholdType = EvbeFen.Dashboards.DashboardThresholdType;

namespace EvbeFen.Dashboards
{
    /// <summary>
    /// The kind of threshold applied to a dashboard value.
    /// </summary>
    public enum DashboardThresholdType
    {
        /// <summary>
        /// Values are explicit so stored or serialized numbers keep their meaning; append new kinds
        /// rather than renumbering.
        /// </summary>
        Alarm = 0,
        WarmingUp = 1,
    }
}

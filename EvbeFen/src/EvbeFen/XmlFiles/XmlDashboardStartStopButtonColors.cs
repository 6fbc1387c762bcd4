/*
 * Plain settings object holding three color strings as read-write properties.
 */
namespace EvbeFen.XmlFiles
{
    public class XmlDashboardStartStopButtonColors
    {
        public string StartColor { get; set; }
        public string StopColor { get; set; }
        public string DisabledColor { get; set; }
    }
}

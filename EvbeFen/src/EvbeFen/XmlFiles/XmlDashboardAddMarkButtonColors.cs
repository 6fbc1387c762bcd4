/*
 * Plain settings object holding two color strings as read-write properties.
 */
namespace EvbeFen.XmlFiles
{
    public class XmlDashboardAddMarkButtonColors
    {
        public string EnabledColor { get; set; }
        public string DisabledColor { get; set; }
    }
}

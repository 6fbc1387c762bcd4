/*
 * Describes a start/stop button widget that carries only its own color set.
 */
namespace EvbeFen.XmlFiles
{
	public class XmlDashboardStartStopButtonWidget : XmlDashboardWidget
	{
		public XmlDashboardStartStopButtonColors Colors { get; set; } = new XmlDashboardStartStopButtonColors();
	}
}

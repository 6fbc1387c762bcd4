/*
 * Holds the ordered widget list of one dashboard page.
 */
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardPage
	{
		/// <summary>
		/// XmlSerializer handles only the widget types listed here, writing each as an element
		/// named after its type. A new widget subclass must be added here, or serializing a page
		/// that contains it throws.
		/// </summary>
		[XmlArrayItem(typeof(XmlDashboardTextInstrument))]
		[XmlArrayItem(typeof(XmlDashboardBarInstrument))]
		[XmlArrayItem(typeof(XmlDashboardVerticalBarInstrument))]
		[XmlArrayItem(typeof(XmlDashboardGaugeInstrument))]
		[XmlArrayItem(typeof(XmlDashboardChartInstrument))]
		[XmlArrayItem(typeof(XmlDashboardLedInstrument))]
		[XmlArrayItem(typeof(XmlDashboardTextDigInstrument))]
		[XmlArrayItem(typeof(XmlDashboardStartStopButtonWidget))]
		[XmlArrayItem(typeof(XmlDashboardAddMarkButtonWidget))]
		public XmlDashboardWidget[] Widgets { get; set; } = new XmlDashboardWidget[0];
	}
}

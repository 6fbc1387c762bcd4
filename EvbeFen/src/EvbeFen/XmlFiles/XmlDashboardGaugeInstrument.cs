/*
 * Describes a gauge instrument: one parameter with optional bounds, a peak-display flag and its
 * own color set.
 */
namespace EvbeFen.XmlFiles
{
	public class XmlDashboardGaugeInstrument : XmlDashboardSingleParamInstrument
	{
		public float? Min { get; set; }
		public float? Max { get; set; }
		public bool ShowPeak { get; set; }
		public XmlDashboardGaugeInstrumentColors Colors { get; set; } = new XmlDashboardGaugeInstrumentColors();
	}
}

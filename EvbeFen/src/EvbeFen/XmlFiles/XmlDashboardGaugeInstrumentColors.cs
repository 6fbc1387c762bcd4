/*
 * Holds a gauge's color strings, with the same fields as the bar instrument's set: normal text,
 * track and fill, alarm and warming-up.
 */
namespace EvbeFen.XmlFiles
{
	public class XmlDashboardGaugeInstrumentColors
	{
		public string NormalTitleText { get; set; }
		public string NormalValueText { get; set; }
		public string NormalUnitText { get; set; }
		public string NormalBarTrack { get; set; }
		public string NormalBarFill { get; set; }
		public string Alarm { get; set; }
		public string WarmingUp { get; set; }
	}
}

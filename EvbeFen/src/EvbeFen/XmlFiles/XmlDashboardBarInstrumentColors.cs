/*
 * Declares the global alias BarInstrumentColors and the XML-serialized color strings of a bar
 * instrument: normal text, bar track and fill, alarm and warming-up.
 */
global using BarInstrumentColors = EvbeFen.XmlFiles.XmlDashboardBarInstrumentColors;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardBarInstrumentColors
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

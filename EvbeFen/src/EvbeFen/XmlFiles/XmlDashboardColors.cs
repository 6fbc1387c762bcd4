/*
 * Declares the global alias DashboardColors and the dashboard-wide color strings: a background
 * plus the same text, bar, alarm, warming-up and chart fields that the per-instrument color
 * classes carry.
 */
global using DashboardColors = EvbeFen.XmlFiles.XmlDashboardColors;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardColors
	{
		public string Background { get; set; }
		public string NormalTitleText { get; set; }
		public string NormalValueText { get; set; }
		public string NormalUnitText { get; set; }
		public string NormalBarTrack { get; set; }
		public string NormalBarFill { get; set; }
		public string Alarm { get; set; }
		public string WarmingUp { get; set; }
		public string ChartAreaBackground { get; set; }
		public string ChartAxes { get; set; }
	}
}

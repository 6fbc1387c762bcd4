/*
 * Holds a chart instrument's color strings for title text, chart area background and axes.
 */
global using ChartColors = EvbeFen.XmlFiles.XmlDashboardChartInstrumentColors;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardChartInstrumentColors
	{
		public string NormalTitleText { get; set; }
		public string ChartAreaBackground { get; set; }
		public string ChartAxes { get; set; }
	}
}

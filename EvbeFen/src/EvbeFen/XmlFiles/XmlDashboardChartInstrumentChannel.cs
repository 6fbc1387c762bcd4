/*
 * Pairs one chart channel's parameter reference with the color string used to draw it.
 */
global using ChartInstrumentChannel = EvbeFen.XmlFiles.XmlDashboardChartInstrumentChannel;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardChartInstrumentChannel
	{
		public XmlLogParamRef ParamRef { get; set; }
		public string Color { get; set; }
	}
}

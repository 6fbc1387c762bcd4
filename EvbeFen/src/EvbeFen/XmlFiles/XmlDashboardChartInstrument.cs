/*
 * Describes a multi-channel chart instrument: each channel pairs a parameter reference with a
 * color, alongside optional axis bounds, time span, line thickness and chart colors.
 */
using System.Linq;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardChartInstrument : XmlDashboardInstrument
	{
		public XmlDashboardChartInstrumentChannel[] Channels { get; set; } = new XmlDashboardChartInstrumentChannel[0];
		public float? Min { get; set; }
		public float? Max { get; set; }
		public int TimeSpan { get; set; } = 10;
		public int LineThickness { get; set; } = 4;
		public XmlDashboardChartInstrumentColors Colors { get; set; } = new XmlDashboardChartInstrumentColors();

		/// <summary>
		/// Builds a new array on each read, with one entry per channel in channel order, so cleared
		/// channels show up as null entries.
		/// </summary>
		public override XmlLogParamRef[] ParamRefs => Channels.Select(channel => channel.ParamRef).ToArray();

		public override void ClearParamRefs()
		{
			// Keeps every channel and its color and drops only the parameter reference.
			for (var i = 0; i < Channels.Length; i++)
				Channels[i].ParamRef = null;
		}
	}
}

using System;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// A chart plots one line per channel; TimeSpan is the visible span in seconds.
/// </summary>
[XmlType("XmlDashboardChartInstrument")]
public class DashboardChartInstrument : Widget2
{
    [XmlArray("Channels")]
    public ChartInstrumentChannel[] Channels { get; set; } = new ChartInstrumentChannel[0];

    [XmlElement("Min")]
    public Single? Min { get; set; }

    [XmlElement("Max")]
    public Single? Max { get; set; }

    [XmlElement("TimeSpan")]
    public int TimeSpan { get; set; } = 10;

    [XmlElement("LineThickness")]
    public int LineThickness { get; set; } = 4;

    [XmlElement("Colors")]
    public ChartColors Colors { get; set; } = new ChartColors();

    public override ParamReference[] Parameters
    {
        get { return Channels.Select(channel => channel.ParamRef).ToArray(); }
    }

    public override void ClearParameter()
    {
        foreach (ChartInstrumentChannel channel in Channels)
            channel.ParamRef = null;
    }
}

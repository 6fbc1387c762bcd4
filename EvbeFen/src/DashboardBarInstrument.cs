using System;
using System.Xml.Serialization;

[XmlType("XmlDashboardBarInstrument")]
public class DashboardBarInstrument : Instrument
{
    [XmlElement("Min")]
    public Single? Min { get; set; }

    [XmlElement("Max")]
    public Single? Max { get; set; }

    [XmlElement("ShowPeak")]
    public bool ShowPeak { get; set; }

    [XmlElement("Colors")]
    public BarInstrumentColors Colors { get; set; } = new BarInstrumentColors();
}

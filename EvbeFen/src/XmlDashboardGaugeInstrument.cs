/*
 * Gauge instrument data and its color set, both mapped to XML. GaugeInstrument adds an optional
 * Min and Max and a ShowPeak flag to the inherited parameter, unit and thresholds. Its Colors
 * property holds a GaugeColors object that is created along with the instrument. GaugeColors keeps
 * seven color strings as XML elements, and nothing here parses or checks them.
 */
using System;
using System.Xml.Serialization;

[XmlType("XmlDashboardGaugeInstrument")]
public class GaugeInstrument : Instrument
{
    /// <summary>
    /// Null leaves a bound unset; nothing checks that Min is below Max.
    /// </summary>
    private Single? m_min;
    private Single? m_max;
    private bool m_showPeak;

    [XmlElement("Min")]
    public Single? Min
    {
        get { return m_min; }
        set { m_min = value; }
    }

    [XmlElement("Max")]
    public Single? Max
    {
        get { return m_max; }
        set { m_max = value; }
    }

    [XmlElement("ShowPeak")]
    public bool ShowPeak
    {
        get { return m_showPeak; }
        set { m_showPeak = value; }
    }

    /// <summary>
    /// Created up front, so Colors is not null on a new gauge unless a caller sets it to null.
    /// </summary>
    private GaugeColors m_colors = new GaugeColors();
    [XmlElement("Colors")]
    public GaugeColors Colors
    {
        get { return m_colors; }
        set { m_colors = value; }
    }
}

// ------------------------------------------------------------------

public class GaugeColors
{
    /// <summary>
    /// Each color is kept as raw text, with no check of its format.
    /// </summary>
    private string m_normalTitleText;
    private string m_normalValueText;
    private string m_normalUnitText;
    private string m_normalBarTrack;
    private string m_normalBarFill;
    private string m_alarm;
    private string m_warmingUp;

    [XmlElement("NormalTitleText")]
    public string NormalTitleText
    {
        get { return m_normalTitleText; }
        set { m_normalTitleText = value; }
    }

    [XmlElement("NormalValueText")]
    public string NormalValueText
    {
        get { return m_normalValueText; }
        set { m_normalValueText = value; }
    }

    [XmlElement("NormalUnitText")]
    public string NormalUnitText
    {
        get { return m_normalUnitText; }
        set { m_normalUnitText = value; }
    }

    [XmlElement("NormalBarTrack")]
    public string NormalBarTrack
    {
        get { return m_normalBarTrack; }
        set { m_normalBarTrack = value; }
    }

    [XmlElement("NormalBarFill")]
    public string NormalBarFill
    {
        get { return m_normalBarFill; }
        set { m_normalBarFill = value; }
    }

    [XmlElement("Alarm")]
    public string Alarm
    {
        get { return m_alarm; }
        set { m_alarm = value; }
    }

    [XmlElement("WarmingUp")]
    public string WarmingUp
    {
        get { return m_warmingUp; }
        set { m_warmingUp = value; }
    }
}

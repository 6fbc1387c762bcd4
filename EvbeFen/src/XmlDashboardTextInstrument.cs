/*
 * Text instrument data and its color set for XML. TextInstrument adds only a Colors property to
 * the inherited Instrument members. TextColors holds the gauge's color strings minus the two bar
 * entries, five in all.
 */
using System.Xml.Serialization;

[XmlType("XmlDashboardTextInstrument")]
public class TextInstrument : Instrument
{
    [XmlElement("Colors")]
    public TextColors Colors
    {
        get { return m_colors; }
        set { m_colors = value; }
    }

    /// <summary>
    /// Created with the instrument, so Colors is non-null on a new one.
    /// </summary>
    private TextColors m_colors = new TextColors();
}

// ------------------------------------------------------------------

public class TextColors
{
    /// <summary>
    /// Plain strings with no defaults; an unset one stays null and is left out of the XML.
    /// </summary>
    private string m_normalTitleText;
    private string m_normalValueText;
    private string m_normalUnitText;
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

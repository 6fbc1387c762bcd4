/*
 * One threshold: an optional single-precision value, a ThresholdType and a FlashScreen flag, each
 * an XML element.
 */
using System;
using System.Xml.Serialization;

public class Threshold
{
    /// <summary>
    /// Null means no value is set, which is how a new Threshold starts.
    /// </summary>
    private Single? m_value;
    private ThresholdType m_type;
    private bool m_flashScreen;

    [XmlElement("Value")]
    public Single? Value
    {
        get { return m_value; }
        set { m_value = value; }
    }

    [XmlElement("Type")]
    public ThresholdType Type
    {
        get { return m_type; }
        set { m_type = value; }
    }

    [XmlElement("FlashScreen")]
    public bool FlashScreen
    {
        get { return m_flashScreen; }
        set { m_flashScreen = value; }
    }
}

/*
 * Start/stop button widget, serialized under its own XML type name with a gradient color set.
 */
using System.Xml.Serialization;

[XmlType("XmlDashboardStartStopButtonWidget")]
public class StartStopButtonWidget : PositionedWidget
{
    [XmlElement("Colors")]
    public GradientColors Colors
    {
        get { return m_colors; }
        set { m_colors = value; }
    }

    private GradientColors m_colors = new GradientColors();
}

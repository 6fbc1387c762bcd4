using System.Xml.Serialization;

[XmlType("XmlDashboardPage")]
public class DashboardPage
{
    /// <summary>
    /// Starts as an empty array, so a page with no Widgets element never has null Widgets.
    /// </summary>
    private PositionedWidget[] m_widgets = new PositionedWidget[0];

    /// <summary>
    /// Each concrete widget type must be listed here. The serializer rejects an unlisted subclass
    /// on save and skips unknown item elements on load.
    /// </summary>
    [XmlArray("Widgets")]
    [XmlArrayItem(typeof(TextInstrument))]
    [XmlArrayItem(typeof(DashboardBarInstrument))]
    [XmlArrayItem(typeof(VerticalBarInstrument))]
    [XmlArrayItem(typeof(GaugeInstrument))]
    [XmlArrayItem(typeof(DashboardChartInstrument))]
    [XmlArrayItem(typeof(LedInstrument))]
    [XmlArrayItem(typeof(TextDigInstrument))]
    [XmlArrayItem(typeof(StartStopButtonWidget))]
    [XmlArrayItem(typeof(DashboardAddMarkButtonWidget))]
    public PositionedWidget[] Widgets
    {
        get { return m_widgets; }
        set { m_widgets = value; }
    }

    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int ComputeSwitchValue(int code)
    {
        switch (code)
        {
            case 141: return 28;
            case 145: return 24;
            default: return -1;
        }
    }
}

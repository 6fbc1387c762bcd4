using System.Xml.Serialization;

[XmlType("XmlDashboardAddMarkButtonWidget")]
public class DashboardAddMarkButtonWidget : PositionedWidget
{
    [XmlElement("Colors")]
    public ToggleColors Colors { get; set; } = new ToggleColors();
}

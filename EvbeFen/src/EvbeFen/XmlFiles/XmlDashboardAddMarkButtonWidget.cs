/*
 * Add-mark button widget settings; Colors starts as a new default colors object, not null.
 */
namespace EvbeFen.XmlFiles
{
    public class XmlDashboardAddMarkButtonWidget : XmlDashboardWidget
    {
        private XmlDashboardAddMarkButtonColors _colors = new XmlDashboardAddMarkButtonColors();

        public XmlDashboardAddMarkButtonColors Colors { get => _colors; set => _colors = value; }
    }
}

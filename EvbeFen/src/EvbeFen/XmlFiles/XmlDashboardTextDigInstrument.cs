/*
 * Holds the serialized settings for a text/digital dashboard instrument: the inherited
 * single-parameter settings plus a colors object with separate title and value text colors.
 */
namespace EvbeFen.XmlFiles
{
	public class XmlDashboardTextDigInstrument : XmlDashboardSingleParamInstrument
	{
        /// <summary>
        /// Created up front so that Colors is non-null even when the XML has no colors element; the
        /// two text colors inside it stay null until set.
        /// </summary>
        XmlDashboardTextDigInstrumentColors _colors = new XmlDashboardTextDigInstrumentColors();
        public XmlDashboardTextDigInstrumentColors Colors
        {
            get { return _colors; }
            set { _colors = value; }
        }
    }

    public class XmlDashboardTextDigInstrumentColors
    {
        string _normalTitleText;
        public string NormalTitleText
        {
            get { return _normalTitleText; }
            set { _normalTitleText = value; }
        }

        string _normalValueText;
        public string NormalValueText
        {
            get { return _normalValueText; }
            set { _normalValueText = value; }
        }
    }
}

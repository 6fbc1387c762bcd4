/*
 * Holds the serialized settings for an LED dashboard instrument: the inherited single-parameter
 * settings, a colors object and an ordered list of color strings, one per state.
 */
namespace EvbeFen.XmlFiles
{
	public class XmlDashboardLedInstrument : XmlDashboardSingleParamInstrument
	{
        XmlDashboardLedInstrumentColors _colors = new XmlDashboardLedInstrumentColors();
        public XmlDashboardLedInstrumentColors Colors
        {
            get { return _colors; }
            set { _colors = value; }
        }

        /// <summary>
        /// Starts as an empty array rather than null, so an instrument with no states listed still
        /// yields a usable zero-length list.
        /// </summary>
        string[] _stateColors = new string[0];
        public string[] StateColors
        {
            get { return _stateColors; }
            set { _stateColors = value; }
        }
    }

    public class XmlDashboardLedInstrumentColors
    {
        string _normalTitleText;
        public string NormalTitleText
        {
            get { return _normalTitleText; }
            set { _normalTitleText = value; }
        }
    }
}

/*
 * Bar instrument settings that add optional Min and Max limits, a peak flag and a colors object.
 */
namespace EvbeFen.XmlFiles
{
    public class XmlDashboardBarInstrument : XmlDashboardSingleParamInstrument
    {
        /// <summary>
        /// Null means no limit is set, which a plain float could not express.
        /// </summary>
        private float? _min;

        private float? _max;

        private bool _showPeak;
        private XmlDashboardBarInstrumentColors _colors = new XmlDashboardBarInstrumentColors();

        public float? Min { get => _min; set => _min = value; }

        public float? Max { get => _max; set => _max = value; }

        public bool ShowPeak { get => _showPeak; set => _showPeak = value; }
        public XmlDashboardBarInstrumentColors Colors { get => _colors; set => _colors = value; }
    }
}

using System.Collections.Generic;
using System.Xml.Serialization;
using EvbeFen;

namespace DrareTo
{
    public class DashboardSettings
    {
        private Dictionary<string, string> _activeDashboards = new Dictionary<string, string>();

        [XmlIgnore]
        public Dictionary<string, string> ActiveDashboards
        {
            get => _activeDashboards;
            set => _activeDashboards = value;
        }

        /// <summary>
        /// XML serialization can't handle a dictionary, so this array surrogate carries
        /// ActiveDashboards; assigning it replaces the whole dictionary.
        /// </summary>
        public NameValuePair[] XmlActiveDashboards
        {
            get => XmlPropertyConverter.ToNameValuePairs(ActiveDashboards);
            set => ActiveDashboards = XmlPropertyConverter.ToDictionary(value);
        }
    }
}

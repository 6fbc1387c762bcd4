/*
 * Text dashboard instrument in XML form; Colors starts as a fresh empty colour set rather than
 * null, so it can be used right after construction.
 */
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardTextInstrument : XmlDashboardSingleParamInstrument
	{
		private XmlDashboardTextInstrumentColors colors = new XmlDashboardTextInstrumentColors();

		public XmlDashboardTextInstrumentColors Colors
		{
			get { return this.colors; }
			set { this.colors = value; }
		}
	}
}

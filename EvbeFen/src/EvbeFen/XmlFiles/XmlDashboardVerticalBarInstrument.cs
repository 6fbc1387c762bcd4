/*
 * Vertical bar instrument in XML form; it adds nothing to its bar base class.
 */
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardVerticalBarInstrument : XmlDashboardBarInstrument
	{
	}
}

/*
 * Bar instrument stored under its own XML type name, adding no members.
 */
using System.Xml.Serialization;

[XmlType("XmlDashboardVerticalBarInstrument")]
public class VerticalBarInstrument : DashboardBarInstrument
{
}

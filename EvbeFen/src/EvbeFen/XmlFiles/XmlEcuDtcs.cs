/*
 * Fault codes for one ECU in XML form, with type and name strings and the code list.
 */
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
	public class XmlEcuDtcs
	{
		private string ecuType;
		/// <summary>
		/// The name and the code list start empty rather than null; the type stays null until set.
		/// </summary>
		private string ecuName = "";
		private XmlEcuDtc[] dtcs = new XmlEcuDtc[0];

		public string EcuType
		{
			get { return this.ecuType; }
			set { this.ecuType = value; }
		}

		public string EcuName
		{
			get { return this.ecuName; }
			set { this.ecuName = value; }
		}

		public XmlEcuDtc[] Dtcs
		{
			get { return this.dtcs; }
			set { this.dtcs = value; }
		}
	}
}

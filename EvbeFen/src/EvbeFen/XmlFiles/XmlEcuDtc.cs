/*
 * One diagnostic trouble code and its description as stored in XML; both are strings and start
 * null.
 */
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
	public class XmlEcuDtc
	{
		private string code;
		private string description;

		public string Code
		{
			get { return this.code; }
			set { this.code = value; }
		}

		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}
	}
}

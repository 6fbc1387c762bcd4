/*
 * Plain XML-bound holder for the colours a text instrument uses: title, value and unit text in the
 * normal state, plus alarm and warming-up colours. All five are kept as strings and start null,
 * and nothing here parses or checks them.
 */
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardTextInstrumentColors
	{
		private string normalTitleText;
		private string normalValueText;
		private string normalUnitText;
		private string alarm;
		private string warmingUp;

		public string NormalTitleText
		{
			get { return this.normalTitleText; }
			set { this.normalTitleText = value; }
		}

		public string NormalValueText
		{
			get { return this.normalValueText; }
			set { this.normalValueText = value; }
		}

		public string NormalUnitText
		{
			get { return this.normalUnitText; }
			set { this.normalUnitText = value; }
		}

		public string Alarm
		{
			get { return this.alarm; }
			set { this.alarm = value; }
		}

		public string WarmingUp
		{
			get { return this.warmingUp; }
			set { this.warmingUp = value; }
		}
	}
}

/*
 * Holds an analog logging parameter as read from XML, and ToLogParam turns it into a runtime
 * AnalogLogParam that carries the same scaling.
 */
using System.Xml.Serialization;

using EvbeFen.Logging;

namespace EvbeFen.XmlFiles
{
	public class XmlAnalogLogParam : XmlLogParam
	{
		private AnalogScaling scaling;

		public AnalogScaling Scaling
		{
			get { return this.scaling; }
			set { this.scaling = value; }
		}

		public override LogParam ToLogParam(EcuType ecuType, string calId)
		{
			AnalogLogParam logParam = new AnalogLogParam();
			SetLogParam(logParam, ecuType, calId);
			logParam.Scaling = Scaling;
			return logParam;
		}
	}
}

/*
 * XML form of a digital logging parameter; ToLogParam converts it into a DigitalLogParam with the
 * same mask and state list.
 */
using System.Xml;
using System.Xml.Serialization;

using EvbeFen.Logging;

namespace EvbeFen.XmlFiles
{
	public class XmlDigitalLogParam : XmlLogParam
	{
		private uint mask;
		private DigitalState[] digitalStates;

		public DigitalState[] DigitalStates
		{
			get { return this.digitalStates; }
			set { this.digitalStates = value; }
		}

		/// <summary>
		/// Kept out of the XML, because the mask is written through XmlMask as a hex string
		/// instead.
		/// </summary>
		[XmlIgnore]
		public uint Mask
		{
			get { return this.mask; }
			set { this.mask = value; }
		}

		/// <summary>
		/// Serialized under the element name Mask; on reading, XmlUtils parses the text back into a
		/// 32-bit unsigned value.
		/// </summary>
		[XmlElement("Mask")]
		public string XmlMask
		{
			get { return XmlUtils.ToHexString(this.Mask); }
			set { this.Mask = XmlUtils.ParseUInt32(value); }
		}

		public override LogParam ToLogParam(EcuType ecuType, string calId)
		{
			DigitalLogParam logParam = new DigitalLogParam();
			SetLogParam(logParam, ecuType, calId);
			logParam.Mask = Mask;
			logParam.States = DigitalStates;
			return logParam;
		}
	}
}

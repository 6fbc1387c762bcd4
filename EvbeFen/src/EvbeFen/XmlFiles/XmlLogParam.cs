using System.Xml.Serialization;

using EvbeFen.Logging;

namespace EvbeFen.XmlFiles
{
	/// <summary>
	/// Fields common to analog and digital entries of a log params file; ReadAddress is written as
	/// a hex string.
	/// </summary>
	public abstract class XmlLogParam
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string ReadMethod { get; set; }

		[XmlIgnore]
		public uint ReadAddress { get; set; }

		[XmlElement("ReadAddress")]
		public string XmlReadAddress
		{
			get { return XmlUtils.ToHexString(this.ReadAddress); }
			set { this.ReadAddress = XmlUtils.ParseUInt32(value); }
		}

		public DataType DataType { get; set; }
		public bool LogByDefault { get; set; }
		public bool DebugOnly { get; set; }
		public int SubaruInitStringByteNum { get; set; } = -1;
		public int SubaruInitStringBitIndex { get; set; }

		public abstract LogParam ToLogParam(EcuType ecuType, string calId);

		protected void SetLogParam(LogParam logParam, EcuType ecuType, string calId)
		{
			logParam.Name = Name;
			logParam.Description = Description;
			logParam.ReadMethod = ReadMethod;
			logParam.ReadAddress = ReadAddress;
			logParam.DataType = DataType;
			logParam.LogByDefault = LogByDefault;
			logParam.DebugOnly = DebugOnly;
			logParam.SubaruInitStringByteNum = SubaruInitStringByteNum;
			logParam.SubaruInitStringBitIndex = SubaruInitStringBitIndex;
			logParam.EcuType = ecuType;
		}
	}
}

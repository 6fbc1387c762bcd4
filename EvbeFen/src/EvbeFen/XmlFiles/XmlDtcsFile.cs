/*
 * Root of a fault-code XML file, holding a free comment, name/value properties and per-ECU code
 * lists. Load reads it and Save writes it with XmlSerializer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace EvbeFen.XmlFiles
{
	public class XmlDtcsFile
	{
		private Dictionary<string, string> properties = new Dictionary<string, string>();
		private string comment = "";
		private XmlEcuDtcs[] ecusDtcs;

		/// <summary>
		/// XmlSerializer cannot serialize a Dictionary, so it is skipped here and stored through
		/// XmlProperties as name/value pairs.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, string> Properties
		{
			get { return this.properties; }
			set { this.properties = value; }
		}

		public string Comment
		{
			get { return this.comment; }
			set { this.comment = value; }
		}

		public XmlEcuDtcs[] EcusDtcs
		{
			get { return this.ecusDtcs; }
			set { this.ecusDtcs = value; }
		}

		/// <summary>
		/// Reading converts the dictionary with XmlUtils; setting replaces Properties wholesale
		/// with the converted result.
		/// </summary>
		public NameValuePair[] XmlProperties
		{
			get { return XmlUtils.ToNameValuePairArray(this.Properties); }
			set { this.Properties = XmlUtils.ToDictionary(value); }
		}

		public static XmlDtcsFile Load(string path)
		{
			// FileMode.Open fails if the file does not exist; the stream is closed whether
			// deserialization ends normally or throws.
			using (Stream fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlDtcsFile));
				return (XmlDtcsFile)xmlSerializer.Deserialize(fileStream);
			}
		}

		public void Save(string path)
		{
			// FileMode.Create truncates an existing file, so a save fully replaces its earlier
			// content.
			using (Stream fileStream = File.Open(path, FileMode.Create, FileAccess.Write))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlDtcsFile));
				xmlSerializer.Serialize(fileStream, this);
			}
		}
	}
}

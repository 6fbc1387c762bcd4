/*
 * Loads and saves a whole dashboard as XML through XmlSerializer. The versioned root holds a name,
 * vehicle id, screen orientation and size, pages of widgets, shared colors and a background mode.
 * Load opens the file read-only and passes the stream to FromStream, which deserializes it and
 * then checks the version. Save stamps the current version onto the object before writing.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardFile
	{
		public const int CurrentVersion = 1;
		public int Version { get; set; }
		public string Name { get; set; } = "";
		public string VehicleId { get; set; } = "";
		public XmlDashboardOrientation ScreenOrientation { get; set; }
		public int ScreenWidth { get; set; }
		public int ScreenHeight { get; set; }
		public XmlDashboardPage[] Pages { get; set; } = new XmlDashboardPage[0];
		public XmlDashboardColors Colors { get; set; } = new XmlDashboardColors();
		public XmlDashboardBackgroundMode BackgroundMode { get; set; } = XmlDashboardBackgroundMode.Single;

		public static XmlDashboardFile FromStream(Stream stream)
		{
			var xmlSerializer = new XmlSerializer(typeof(XmlDashboardFile));
			// DTDs are ignored and no resolver is set, so DTD references and external entities in
			// the input are not fetched.
			var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			XmlDashboardFile result;
			using (var reader = XmlReader.Create(stream, readerSettings))
				result = (XmlDashboardFile)xmlSerializer.Deserialize(reader);
			// Files in a newer format are rejected. An older version passes, and so does a missing
			// Version element, which stays at its default of 0.
			if (result.Version > CurrentVersion)
				throw new FileLoadException("Cannot parse format: the used app version is too old. Please make sure you have the latest app version installed and try again.");
			return result;
		}
		public static XmlDashboardFile Load(string path)
		{
			using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
				return FromStream(stream);
		}
		public void Save(string path)
		{
			// FileMode.Create replaces the contents of any existing file at this path.
			using (var stream = File.Open(path, FileMode.Create, FileAccess.Write))
			{
			Version = CurrentVersion;
			var xmlSerializer = new XmlSerializer(typeof(XmlDashboardFile));
				xmlSerializer.Serialize(stream, this);
			}
		}
	}
}

using System.IO;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Root of a saved dashboard, written in the same format as XmlDashboardFile.
/// </summary>
[XmlType("XmlDashboardFile")]
public class DashboardFile
{
    public const int CurrentVersion = 1;

    public int Version { get; set; }
    public string Name { get; set; } = "";
    public string VehicleId { get; set; } = "";
    public EditMode ScreenOrientation { get; set; }
    public int ScreenWidth { get; set; }
    public int ScreenHeight { get; set; }
    public DashboardPage[] Pages { get; set; } = new DashboardPage[0];
    public DashboardColors Colors { get; set; } = new DashboardColors();
    public BackgroundMode BackgroundMode { get; set; } = BackgroundMode.Single;
    public LoggingSettings Logging { get; set; } = new LoggingSettings();

    /// <summary>
    /// Rejects a file whose Version is newer than CurrentVersion.
    /// </summary>
    public static DashboardFile LoadFromStream(Stream stream)
    {
        var serializer = new XmlSerializer(typeof(DashboardFile));
        var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        DashboardFile result;
        using (var reader = XmlReader.Create(stream, readerSettings))
            result = (DashboardFile)serializer.Deserialize(reader);
        if (result.Version > CurrentVersion)
            throw new FileLoadException("Cannot parse format: the used app version is too old. Please make sure you have the latest app version installed and try again.");
        return result;
    }

    public static DashboardFile LoadFromFile(string path)
    {
        using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            return LoadFromStream(stream);
    }

    public void SaveToFile(string path)
    {
        Version = CurrentVersion;
        using (var stream = File.Open(path, FileMode.Create, FileAccess.Write))
            new XmlSerializer(typeof(DashboardFile)).Serialize(stream, this);
    }
}

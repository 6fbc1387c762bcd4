/*
 * Defines the XML-serialized data shapes for logging preferences, performance results, vehicle
 * recognition tables and dashboard instrument colours, along with a static helper for number
 * strings, property lists and asset loading. Load and save methods create a new XmlSerializer on
 * each call and dispose their file stream when done. PerformanceFile keeps its properties in a
 * dictionary that the serializer never sees directly; the XmlProperties property converts it to
 * and from name/value pairs through XmlPropertyConverter. LoadXml reads assets through AppHost and
 * transparently decompresses files ending in ".gz".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using EvbeFen;
using EvbeFen.Tools;

[XmlType("XmlLoggingPreferencesFile")]
public class LoggingPreferences
{
    public LoggingPreferences()
    {
        // Both arrays start empty rather than null, so a freshly constructed instance can be
        // iterated or saved without null checks.
        SelectedEcuTypes = new EcuType[0];
        LogParamsRefs = new ParamReference[0];
    }

    [XmlArray("SelectedEcuTypes")]
    public EcuType[] SelectedEcuTypes { get; set; }

    [XmlArray("LogParamsRefs")]
    public ParamReference[] LogParamsRefs { get; set; }

    public static LoggingPreferences LoadFromFile(string filePath)
    {
        LoggingPreferences returnVar = null;
        // FileMode.Open throws if the file does not exist, and deserialization errors propagate to
        // the caller; the using block closes the file either way.
        using (Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LoggingPreferences));
            returnVar = (LoggingPreferences)serializer.Deserialize(fileStream);
        }
        return returnVar;
    }

    public void SaveToFile(string filePath)
    {
        // FileMode.Create overwrites an existing file from the start, so a failed serialization
        // can leave a partially written file behind.
        using (Stream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LoggingPreferences));
            serializer.Serialize(fileStream, this);
        }
    }
}

[XmlType("XmlPerfFile")]
public class PerformanceFile
{
    private string _vehicleShortName;

    public PerformanceFile()
    {
        Properties = new Dictionary<string, string>();
        Comment = "";
        Results = new PerfResults();
    }

    [XmlElement("Comment")]
    public string Comment { get; set; }

    [XmlElement("Results")]
    public PerfResults Results { get; set; }

    /// <summary>
    /// Skipped by the serializer because a Dictionary cannot be serialized by XmlSerializer; its
    /// contents travel through XmlProperties instead.
    /// </summary>
    [XmlIgnore]
    public Dictionary<string, string> Properties { get; set; }

    [XmlElement("VehicleShortName")]
    public string VehicleShortName
    {
        get { return _vehicleShortName; }
        set { _vehicleShortName = value; }
    }

    /// <summary>
    /// The getter builds a fresh array on every read and the setter replaces the whole dictionary,
    /// so editing the returned array never changes Properties.
    /// </summary>
    [XmlArray("XmlProperties")]
    public NameValuePair[] XmlProperties
    {
        get { return XmlPropertyConverter.ToNameValuePairs(Properties); }
        set { Properties = XmlPropertyConverter.ToDictionary(value); }
    }

    public static PerformanceFile Load(string filePath)
    {
        using (Stream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PerformanceFile));
            return (PerformanceFile)serializer.Deserialize(fileStream);
        }
    }

    public void Save(string filePath)
    {
        using (Stream fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PerformanceFile));
            serializer.Serialize(fileStream, this);
        }
    }
}

public static class XmlPropertyConverter
{
    /// <summary>
    /// Converts hex and decimal numbers input as strings to uints
    /// </summary>
    public static uint ParseUInt(string str)
    {
        // The "0x" check is case-sensitive: "0x1F" strips the prefix and parses "1F" as hex,
        // giving 31, and "31" also gives 31, but "0X1F" goes to the decimal parse and throws
        // FormatException. Values above uint.MaxValue throw OverflowException.
        return str.StartsWith("0x", StringComparison.InvariantCulture) ? uint.Parse(str.Substring(2), NumberStyles.HexNumber) : uint.Parse(str);
    }

    public static string FormatUInt(uint value)
    {
        // Uppercase hex with no padding, for example 31 becomes "0x1F", which ParseUInt reads back
        // to 31.
        return string.Format("0x{0:X}", value);
    }

    public static NameValuePair[] ToNameValuePairs(IDictionary<string, string> dict)
    {
        // The array is sized to the dictionary count and filled in the dictionary's enumeration
        // order.
        NameValuePair[] returnVar = new NameValuePair[dict.Count];
        int i = 0;
        foreach (KeyValuePair<string, string> kv in dict)
        {
            returnVar[i++] = new NameValuePair(kv.Key, kv.Value);
        }

        return returnVar;
    }

    public static Dictionary<string, string> ToDictionary(NameValuePair[] propertyEntries)
    {
        var returnVar = new Dictionary<string, string>();
        for (int i = 0; i < propertyEntries.Length; ++i)
        {
            var entry = propertyEntries[i];
            // Add throws ArgumentException on a repeated Name, so a file with duplicate property
            // names fails to deserialize; a null Name throws as well.
            returnVar.Add(entry.Name, entry.Value);
        }

        return returnVar;
    }

    public static T LoadXml<T>(string folderPath, string assetPath)
    {
        try
        {
            // The asset path is joined to the folder, so an absolute assetPath makes Path.Combine
            // ignore folderPath.
            var theFilePath = Path.Combine(folderPath, assetPath);
            var theStream = GetAssetStream(theFilePath);

            // Disposing here closes either the raw stream or the CompressedStream wrapper around
            // it.
            using (theStream)
            {
                var serializer = new XmlSerializer(typeof(T));
                T returnVar = (T)serializer.Deserialize(theStream);
                return returnVar;
            }
        }
        catch {
            // Every failure, including unreadable XML or a decompression error, is reported with
            // this same message, and the original exception is not passed on.
            throw new Exception("An asset file required to recognise the vehicle was not found: " + assetPath);
        }
    }

    private static Stream GetAssetStream(string assetFilePath)
    {
        Stream stream = AppHost.OpenFile(assetFilePath);
        // The suffix test ignores case, so "ecus.xml.GZ" is wrapped for decompression while
        // "ecus.xml" is returned as opened.
        if (assetFilePath.EndsWith(".gz", StringComparison.InvariantCultureIgnoreCase))
        {
            return new CompressedStream(stream);
        }

        return stream;
    }
}

[XmlType("VehicleRecognition")]
public class VehicleRecognition
{
    [XmlArray("Ecus")]
    public EcuEntry[] Ecus { get; set; }
}

[XmlType("Ecu")]
public class EcuEntry
{
    [XmlElement("Id")]
    public string Id { get; set; }

    [XmlElement("Type")]
    public EcuType Type { get; set; }

    [XmlElement("CalIdType")]
    public CalibrationIdType CalIdType { get; set; }

    [XmlArray("CalIds")]
    [XmlArrayItem("CalId")]
    public string[] CalIds { get; set; }

    public EcuEntry()
    {
        // This value stays in place when the XML has no CalIdType element, because the serializer
        // only assigns elements it finds.
        CalIdType = CalibrationIdType.ObdStandard;
        CalIds = new string[0];
    }
}

[XmlType("XmlDashboardLedInstrument")]
public class LedInstrument : Instrument
{
    [XmlElement("Colors")]
    public LedColors Colors {
        get { return _colors; }
        set { _colors = value; }
    }

    [XmlArray("StateColors")]
    public string[] StateColors {
        get { return _stateColors; }
        set { _stateColors = value; }
    }

    /// <summary>
    /// Initialized inline so Colors and StateColors are never null on a new instance, even if the
    /// XML omits them.
    /// </summary>
    private LedColors _colors = new LedColors();
    private string[] _stateColors = new string[0];
}

public class LedColors
{
    private string _normalTitleText;

    [XmlElement("NormalTitleText")]
    public string NormalTitleText {
        get { return _normalTitleText; }
        set { _normalTitleText = value; }
    }
}

[XmlType("XmlDashboardTextDigInstrument")]
public class TextDigInstrument : Instrument
{
    [XmlElement("Colors")]
    public TextDigColors Colors {
        get { return _colors; }
        set { _colors = value; }
    }

    /// <summary>
    /// Starts as an empty colour set, so Colors is non-null when the XML leaves it out.
    /// </summary>
    private TextDigColors _colors = new TextDigColors();
}

public class TextDigColors
{
    private string _normalTitleText;
    private string _normalValueText;

    [XmlElement("NormalTitleText")]
    public string NormalTitleText {
        get { return _normalTitleText; }
        set { _normalTitleText = value; }
    }

    [XmlElement("NormalValueText")]
    public string NormalValueText {
        get { return _normalValueText; }
        set { _normalValueText = value; }
    }
}

/// <summary>
/// Colour values are stored as plain strings; nothing in this code parses or validates their
/// format.
/// </summary>
public class GradientColors
{
    private string _startColor;
    private string _stopColor;
    private string _disabledColor;

    [XmlElement("StartColor")]
    public string StartColor {
        get { return _startColor; }
        set { _startColor = value; }
    }

    [XmlElement("StopColor")]
    public string StopColor {
        get { return _stopColor; }
        set { _stopColor = value; }
    }

    [XmlElement("DisabledColor")]
    public string DisabledColor {
        get { return _disabledColor; }
        set { _disabledColor = value; }
    }
}

public class ToggleColors
{
    private string _enabledColor;
    private string _disabledColor;

    [XmlElement("EnabledColor")]
    public string EnabledColor {
        get { return _enabledColor; }
        set { _enabledColor = value; }
    }

    [XmlElement("DisabledColor")]
    public string DisabledColor {
        get { return _disabledColor; }
        set { _disabledColor = value; }
    }
}

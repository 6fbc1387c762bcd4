/*
 * Finds, names, describes and exports the app's per-kind data files, which are kept in folders
 * under the documents directory. Each FileKind maps to a folder through the directory properties
 * and to a name suffix through _typeMap. ListFiles and BuildFileName each switch over those kinds,
 * so a new kind needs a case in both switches and a map entry. Files travel as ValueEntry objects:
 * Label holds the file's path and Source its kind. Most readers branch on Source to choose a
 * loader: ConfigFile, PerformanceFile, DtcsFile, PackageArchive or LogProfile. The global alias
 * makes DtcReader stand for TroubleCodeService throughout the program.
 */
global using DtcReader = TroubleCodeService;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Globalization;
using System.IO.Compression;
using System.Text;

using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.Tools;


static class LogFiles
{
    /// <summary>
    /// The time part uses hyphens rather than colons, so a formatted timestamp can appear in a file
    /// name on platforms that reject colons.
    /// </summary>
    public const string TimestampFormat = @"yyyy-MM-dd HH-mm-ss";

    /// <summary>
    /// Each directory property is rebuilt on every read by combining AppHost.DocumentsDirectory
    /// with string-table names, so it follows any change to the documents directory.
    /// </summary>
    public static string LogDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(139841)); } }
    public static string PerfDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(139894)); } }
    public static string DtcsDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(139881)); } }
    public static string RomDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(139876)); } }
    /// <summary>
    /// The two config directories are two levels below the documents directory; they hold a second
    /// set of files for Rom and LogProfile.
    /// </summary>
    public static string RomConfigDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(139945), StringTable.GetString(139940)); } }
    public static string RomDumpDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(139992)); } }
    public static string InfoDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(139983)); } }
    public static string LogProfileDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(139973)); } }
    public static string LogProfileConfigDirectory { get { return Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(140025), StringTable.GetString(140013)); } }

    /// <summary>
    /// Must run before anything writes, because BuildFileName and SaveToStream open files directly
    /// in these folders without creating them. Listing does not need it, since GetFiles tolerates
    /// missing folders.
    /// </summary>
    public static void EnsureDirectories()
    {
        EnsureExists(LogDirectory);
        EnsureExists(PerfDirectory);
        EnsureExists(DtcsDirectory);
        EnsureExists(RomDirectory);
        EnsureExists(RomConfigDirectory);
        EnsureExists(RomDumpDirectory);
        EnsureExists(InfoDirectory);
        EnsureExists(LogProfileDirectory);
        EnsureExists(LogProfileConfigDirectory);
    }

    private static void EnsureExists(string path)
    {
        // Directory.CreateDirectory also creates missing parent folders, which lets the two-level
        // config paths be created in one call.
        if (!Directory.Exists(path)) Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Returns a kind's files from its main folder and, for Rom and LogProfile, from its config
    /// folder as well. The results are sorted by file name in descending order.
    /// </summary>
    public static ValueEntry[] ListFiles(FileKind kind)
    {
        // The search pattern is a string-table prefix plus the kind's suffix. The map lookup runs
        // before the switch, so a kind missing from _typeMap fails here with KeyNotFoundException
        // rather than reaching the default case.
        string pattern = StringTable.GetString(140007) + _typeMap[kind];

        string[] paths;
        switch(kind)
        {
            case FileKind.Log: paths = GetFiles(LogDirectory, pattern); break;
            case FileKind.Perf: paths = GetFiles(PerfDirectory, pattern); break;
            case FileKind.Dtcs: paths = GetFiles(DtcsDirectory, pattern); break;
            case FileKind.Rom: paths = GetFiles(RomDirectory, pattern); break;
            case FileKind.RomDump: paths = GetFiles(RomDumpDirectory, pattern); break;
            case FileKind.Delete2: paths = GetFiles(InfoDirectory, pattern); break;
            case FileKind.LogProfile: paths = GetFiles(LogProfileDirectory, pattern); break;
            default: throw new Exception(StringTable.GetString(140004));
        }

        // Only Rom and LogProfile have a config folder, matching IsTextKind and
        // GetConfigDirectory; every other kind leaves configPaths null.
        string[] configPaths;
        switch(kind)
        {
            case FileKind.Rom:
                configPaths = GetFiles(RomConfigDirectory, pattern);
                break;
            case FileKind.LogProfile:
                configPaths = GetFiles(LogProfileConfigDirectory, pattern);
                break;
            default:
                configPaths = null;
                break;
        }

        var files = new List<ValueEntry>();
        foreach(string file in paths)
        {
            // The third argument is false for main-folder files and true for config-folder files;
            // callers can tell the two origins apart through it.
            files.Add(new ValueEntry(kind, file, false));
        }
        if(configPaths != null)
        {
            foreach(string file in configPaths)
            {
                files.Add(new ValueEntry(kind, file, true));
            }
        }
        // Arguments are compared as (b, a), so the order is reversed. For example, names "B" and
        // "a" sort as "B" then "a", because the comparison ignores case. Main and config files are
        // interleaved by name, not grouped by origin.
        files.Sort((a, b) => string.Compare(Path.GetFileName(b.Label), Path.GetFileName(a.Label), StringComparison.InvariantCultureIgnoreCase));
        return files.ToArray();
    }

    private static string[] GetFiles(string path, string pattern)
    {
        // A missing folder yields an empty array instead of throwing, so listing works before
        // EnsureDirectories has run.
        if(!Directory.Exists(path))
        {
            return new string[0];
        }
        return Directory.GetFiles(path, pattern);
    }

    /// <summary>
    /// A one-name convenience wrapper around ListFilesMatching.
    /// </summary>
    public static ValueEntry[] ListFilesInDirectory(string vehicleName, string logProfileName)
    {
        var vehicleNames = new string[] { vehicleName };
        return ListFilesMatching(vehicleNames, logProfileName);
    }

    /// <summary>
    /// Opens every Rom package to test it, so the cost grows with the number of Rom files. Packages
    /// that fail to open are dropped, not reported.
    /// </summary>
    public static ValueEntry[] ListFilesMatching(IEnumerable<string> vehicleNames, string logProfileName)
    {
        var files = ListFiles(FileKind.Rom);
        return files.Where(f => AddRom(f, vehicleNames, logProfileName)).ToArray();
    }

    /// <summary>
    /// Returns the kind's suffix from _typeMap, not a folder path.
    /// </summary>
    public static string GetDirectory(FileKind kind)
    {
        return _typeMap[kind];
    }

    /// <summary>
    /// Builds and sorts the full listing, so it is no cheaper than ListFiles.
    /// </summary>
    public static int CountFiles(FileKind kind)
    {
        return ListFiles(kind).Length;
    }

    public static void DeleteFile(ValueEntry entry)
    {
        File.Delete(entry.Label);
    }

    /// <summary>
    /// True exactly for the two kinds that have config folders and that SaveToStream accepts.
    /// </summary>
    public static bool IsTextKind(FileKind kind)
    {
        bool isText;
        switch(kind)
        {
            case FileKind.Rom:
            case FileKind.LogProfile:
                isText = true;
                break;
            default:
                isText = false;
                break;
        }
        return isText;
    }

    /// <summary>
    /// Throws for any kind without a config folder; callers should check IsTextKind first.
    /// </summary>
    public static string GetConfigDirectory(FileKind kind)
    {
        string path;
        switch(kind)
        {
            case FileKind.Rom:
                path = RomConfigDirectory;
                break;
            case FileKind.LogProfile:
                path = LogProfileConfigDirectory;
                break;
            default:
                throw new Exception(StringTable.GetString(139535));
        }
        return path;
    }

    /// <summary>
    /// Opens the source file read-only and copies it into a new timestamped file of the given kind.
    /// The source is never modified.
    /// </summary>
    public static void SaveToFile(FileKind kind, string filePath)
    {
        if(filePath == null) throw new ArgumentNullException(StringTable.GetString(139577));
        using(Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            SaveToStream(kind, stream);
        }
    }

    public static void SaveToStream(FileKind kind, Stream stream)
    {
        if(stream == null) throw new ArgumentNullException(StringTable.GetString(139568));

        // Only Rom and LogProfile may be imported this way; other kinds are written by their own
        // writers, such as WritePerfLog.
        if(kind != FileKind.Rom && kind != FileKind.LogProfile)
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(139557));
        }

        string filePath = BuildFileName(kind);

        // FileMode.Create truncates any existing file at that path. A second save that gets the
        // same timestamped name replaces the first.
        using(Stream outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
            stream.CopyTo(outputStream);
        }
    }

    /// <summary>
    /// The new name is the current local time, formatted invariantly, then a string-table
    /// separator, then the kind's suffix, placed in the kind's folder. Name resolution depends on
    /// this timestamp-first shape, because DescribeFile parses it back through ReadableFilename and
    /// ParseTimestamp.
    /// </summary>
    public static string BuildFileName(FileKind kind)
    {
        DateTime now = DateTime.Now;
        string timestamp = now.ToString(StringTable.GetString(139612), CultureInfo.InvariantCulture);
        string fileExtension = _typeMap[kind];

        string path;
        switch(kind)
        {
            case FileKind.Log: path = LogDirectory; break;
            case FileKind.Perf: path = PerfDirectory; break;
            case FileKind.Dtcs: path = DtcsDirectory; break;
            case FileKind.Rom: path = RomDirectory; break;
            case FileKind.RomDump: path = RomDumpDirectory; break;
            case FileKind.Delete2: path = InfoDirectory; break;
            case FileKind.LogProfile: path = LogProfileDirectory; break;
            default: throw new Exception(StringTable.GetString(139674));
        }
        return Path.Combine(path, timestamp + StringTable.GetString(139653) + fileExtension);
    }

    /// <summary>
    /// The format must match exactly, or DateTime.ParseExact throws FormatException. The result is
    /// a local DateTime, which suits names built from DateTime.Now.
    /// </summary>
    public static DateTime ParseTimestamp(string dateString)
    {
        return DateTime.ParseExact(dateString, StringTable.GetString(139651), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
    }

    /// <summary>
    /// Produces a display title and a subtitle for a file. Any exception in any branch is caught:
    /// the title falls back to the bare file name and the subtitle becomes null, so callers must
    /// handle a null subtitle.
    /// </summary>
    public static void DescribeFile(ValueEntry entry, out string fileFullName, out string subtitle)
    {
        try
        {
            string fileName = Path.GetFileNameWithoutExtension(entry.Label);
            switch(entry.Source)
            {
                case FileKind.Log:
                case FileKind.Perf:
                case FileKind.Dtcs:
                    // For these kinds the title comes from the timestamp in the file name. A file
                    // not named by BuildFileName makes ParseTimestamp throw, which lands in the
                    // catch fallback.
                    fileFullName = ReadableFilename(fileName);
                    subtitle = ReadLogFileSubTitle(entry);
                    break;
                case FileKind.Rom:
                    // The title, description and date are read from the verified package. The date
                    // is parsed with the invariant culture, so a package date string not valid in
                    // that culture sends the call to the fallback.
                    using(var archive = PackageArchive.OpenFileVerified(entry.Label, StringTable.GetString(139695), 0, true))
                    {
                        fileFullName = archive.GetText(StringTable.GetString(139712));
                        string description = archive.GetText(StringTable.GetString(139755));
                        string dateText = archive.GetText(StringTable.GetString(139769));
                        DateTime date = DateTime.Parse(dateText, CultureInfo.InvariantCulture);
                        byte[] checksumBytes;
                        archive.TryGetBytes(StringTable.GetString(139761), out checksumBytes);

                        string checksum;
                        if(checksumBytes == null)
                        {
                            checksum = null;
                        }
                        else
                        {
                            // The checksum is the first four package bytes read as a little-endian
                            // unsigned integer and shown in decimal. For example, bytes 01 00 00
                            // 00 give "1".
                            uint value = EndianBitConverter.ToUInt32(checksumBytes, Endian.Little, 0);
                            checksum = value.ToString();
                        }

                        // The checksum segment is appended only when the package supplied checksum
                        // bytes; otherwise the subtitle has just the description and date.
                        if(checksum != null)
                        {
                            subtitle = string.Join(StringTable.GetString(139749), new string[] { description, date.ToString(), StringTable.GetString(139745) + checksum });
                        }
                        else
                        {
                            subtitle = string.Join(StringTable.GetString(139749), new string[] { description, date.ToString() });
                        }
                    }
                    // An empty stored title is replaced with a string-table placeholder so the
                    // list never shows a blank name.
                    if(fileFullName == "")
                    {
                        fileFullName = StringTable.GetString(139288);
                    }
                    break;
                // RomDump keeps the timestamp-based title but takes its subtitle from two package
                // texts.
                case FileKind.RomDump:
                    fileFullName = ReadableFilename(fileName);
                    using(var archive = PackageArchive.OpenFileVerified(entry.Label, StringTable.GetString(139275), 0, true))
                    {
                        var description = archive.GetText(StringTable.GetString(139755));
                        var detail = archive.GetText(StringTable.GetString(139267));
                        subtitle = string.Join(StringTable.GetString(139749), new string[] { description, detail });
                    }
                    break;
                case FileKind.Delete2:
                    fileFullName = ReadableFilename(fileName);
                    using(var archive = PackageArchive.OpenFileVerified(entry.Label, StringTable.GetString(139327), 0, true))
                    {
                        subtitle = archive.GetText(StringTable.GetString(139318));
                    }
                    break;
                case FileKind.LogProfile:
                    // LogProfile files are fully loaded to get their Name, and an empty name gets
                    // its own placeholder; no subtitle is shown.
                    fileFullName = LogProfile.Load(entry.Label).Name;
                    if(fileFullName == "")
                    {
                        fileFullName = StringTable.GetString(139312);
                    }
                    subtitle = "";
                    break;
                default:
                    fileFullName = Path.GetFileName(entry.Label);
                    subtitle = "";
                    break;
            }
        }
        catch(Exception ex)
        {
            System.Diagnostics.Trace.TraceError(StringTable.GetString(139302) + ex.Message);
            fileFullName = Path.GetFileName(entry.Label);
            subtitle = null;
        }
    }

    /// <summary>
    /// Turns a timestamp-shaped file name into a date string formatted with a string-table pattern
    /// in the current culture.
    /// </summary>
    private static string ReadableFilename(string filename)
    {
        return ParseTimestamp(filename).ToString(StringTable.GetString(139503));
    }

    /// <summary>
    /// Builds the subtitle for Log, Perf and Dtcs files from their header dictionary: the title if
    /// present, the customer reference if any, then the file size. It returns null if loading fails
    /// and an empty string for other kinds.
    /// </summary>
    private static string ReadLogFileSubTitle(ValueEntry entry)
    {
        Dictionary<string, string> headers;
        try
        {
            switch(entry.Source)
            {
                case FileKind.Log:
                    {
                        var config = new ConfigFile(entry.Label);
                        headers = config.Values;
                        break;
                    }
                case FileKind.Perf:
                    {
                        var perf = PerformanceFile.Load(entry.Label);
                        headers = new Dictionary<string, string>();
                        // Headers are copied into a fresh dictionary; only pairs with a non-null
                        // key are kept.
                        foreach(KeyValuePair<string, string> pair in perf.Properties)
                        {
                            if(pair.Key != null)
                            {
                                headers.Add(pair.Key, pair.Value);
                            }
                        }
                        break;
                    }
                case FileKind.Dtcs:
                    {
                        var dtcs = DtcsFile.Load(entry.Label);
                        headers = new Dictionary<string, string>();
                        foreach(KeyValuePair<string, string> pair in dtcs.PropertyMap)
                        {
                            if(pair.Key != null)
                            {
                                headers.Add(pair.Key, pair.Value);
                            }
                        }
                        break;
                    }
                default:
                    return "";
            }
        }
        catch(Exception ex)
        {
            System.Diagnostics.Trace.TraceWarning(StringTable.GetString(139495) + ex.Message);
            return null;
        }

        var sb = new List<string>();

        string title;
        if(headers.TryGetValue(StringTable.GetString(141089), out title))
        {
            sb.Add(title);
        }

        string customers = ReadLogCustomerReference(headers);
        if(null != customers)
        {
            sb.Add(customers);
        }

        // The size is read after the try block, so a failure here is not turned into a null
        // result.
        var fileInfo = new FileInfo(entry.Label);
        ulong size = (ulong)fileInfo.Length;
        string sizeText = SizeFormatter.Format(size);
        sb.Add(sizeText);

        return string.Join(StringTable.GetString(141145), sb);
    }

    /// <summary>
    /// Builds the name a file gets inside the export zip. A marked file shows the mark label
    /// instead of its title. Perf and Dtcs names add a fixed label and a replacement extension to
    /// the bare file name. Log and RomDump names end with the full file name. Unlike DescribeFile,
    /// failures here propagate to the caller.
    /// </summary>
    public static string BuildDisplayName(ValueEntry entry)
    {
        switch(entry.Source)
        {
            case FileKind.Log:
                {
                    var config = new ConfigFile(entry.Label);
                    Dictionary<string, string> headers = config.Values;
                    var parts = new List<string>();
                    string title = ReadHeaderTitle(headers);
                    if(IsMarked(headers))
                    {
                        parts.Add(StringTable.GetString(141141));
                    }
                    else if(title != null)
                    {
                        parts.Add(title);
                    }
                    string customers = ReadLogCustomerReference(headers);
                    if(customers != null)
                    {
                        parts.Add(customers);
                    }
                    string fileName = Path.GetFileName(entry.Label);
                    parts.Add(fileName);
                    return string.Join(StringTable.GetString(141136), parts);
                }
            case FileKind.Perf:
                {
                    var perf = PerformanceFile.Load(entry.Label);
                    Dictionary<string, string> headers = perf.Properties;
                    var parts = new List<string>();
                    // Perf names never include a title, only the optional mark label.
                    if(IsMarked(headers))
                    {
                        parts.Add(StringTable.GetString(141141));
                    }
                    parts.Add(StringTable.GetString(141159));
                    string fileName = Path.GetFileNameWithoutExtension(entry.Label) + StringTable.GetString(141203);
                    parts.Add(fileName);
                    return string.Join(StringTable.GetString(141136), parts);
                }
            case FileKind.Dtcs:
                {
                    var dtcs = DtcsFile.Load(entry.Label);
                    Dictionary<string, string> headers = dtcs.PropertyMap;
                    var parts = new List<string>();
                    string title = ReadHeaderTitle(headers);
                    if(IsMarked(headers))
                    {
                        parts.Add(StringTable.GetString(141141));
                    }
                    else if(title != null)
                    {
                        parts.Add(title);
                    }
                    parts.Add(StringTable.GetString(141198));
                    string fileName = Path.GetFileNameWithoutExtension(entry.Label) + StringTable.GetString(141186);
                    parts.Add(fileName);
                    return string.Join(StringTable.GetString(141136), parts);
                }
            case FileKind.RomDump:
                {
                    var parts = new List<string>();
                    // The two package texts come first; a RomDump package that fails verification
                    // throws out of this method.
                    using(var archive = PackageArchive.OpenFileVerified(entry.Label, StringTable.GetString(141245), 0, true))
                    {
                        parts.Add(archive.GetText(StringTable.GetString(141237)));
                        parts.Add(archive.GetText(StringTable.GetString(141231)));
                    }
                    string fileName = Path.GetFileName(entry.Label);
                    parts.Add(fileName);
                    return string.Join(StringTable.GetString(141136), parts);
                }
            default:
                return Path.GetFileName(entry.Label);
        }
    }

    /// <summary>
    /// Reads one title key from whichever container the kind uses. It returns null when the key is
    /// absent and throws for kinds with no title source, namely Rom, LogProfile and Delete2.
    /// </summary>
    public static string ReadFileTitle(ValueEntry entry)
    {
        switch(entry.Source)
        {
            case FileKind.Log:
                {
                    var config = new ConfigFile(entry.Label);
                    string title;
                    config.Values.TryGetValue(StringTable.GetString(141311), out title);
                    return title;
                }
            case FileKind.Perf:
                {
                    var perf = PerformanceFile.Load(entry.Label);
                    string title;
                    perf.Properties.TryGetValue(StringTable.GetString(141311), out title);
                    return title;
                }
            case FileKind.Dtcs:
                {
                    var dtcs = DtcsFile.Load(entry.Label);
                    string title;
                    dtcs.PropertyMap.TryGetValue(StringTable.GetString(141311), out title);
                    return title;
                }
            case FileKind.RomDump:
                using(var archive = PackageArchive.OpenFileVerified(entry.Label, StringTable.GetString(141301), 0, true))
                {
                    string title;
                    archive.TryGetText(StringTable.GetString(141311), out title);
                    return title;
                }
            default:
                throw new Exception(StringTable.GetString(141293));
        }
    }

    private static string ReadHeaderTitle(Dictionary<string, string> headers)
    {
        string title;
        headers.TryGetValue(StringTable.GetString(140823), out title);
        return title;
    }

    /// <summary>
    /// Prefers a single customer-reference header. Otherwise it gathers numbered headers from index
    /// 1 upward, stopping at the first missing index. For example, if indexes 1 and 2 exist and 3
    /// does not, it returns the two values joined with a separator. If index 1 is missing, it
    /// returns null even when index 2 exists.
    /// </summary>
    private static string ReadLogCustomerReference(Dictionary<string, string> headers)
    {
        string customerRef;
        if(headers.TryGetValue(StringTable.GetString(140819), out customerRef))
        {
            return customerRef;
        }

        var sb = new StringBuilder();
        for(int index = 1; headers.TryGetValue(string.Format(StringTable.GetString(140807), index), out customerRef); index++)
        {
            if(sb.Length > 0)
            {
                sb.Append(StringTable.GetString(140809));
            }
            sb.Append(customerRef);
        }

        if(sb.Length != 0)
        {
            return sb.ToString();
        }
        return null;
    }

    /// <summary>
    /// A file counts as marked only when the mark header exists and its value ends with a
    /// string-table suffix, compared culture-invariantly and case-sensitively.
    /// </summary>
    private static bool IsMarked(Dictionary<string, string> headers)
    {
        string value;
        if(headers.TryGetValue(StringTable.GetString(140857), out value))
        {
            if(value.EndsWith(StringTable.GetString(140849), StringComparison.InvariantCulture))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds the header dictionary stored with a new log. It holds fixed app identity entries, a
    /// vehicle name, an optional extra value and per-ECU entries. Dictionary.Add is used
    /// throughout, so two entries with the same key throw ArgumentException.
    /// </summary>
    public static Dictionary<string, string> BuildSettingsMap(EcuProvider provider, IReadOnlyDictionary<EcuInfo2, DeviceProfile> profiles, string extraValue, IReadOnlyDictionary<EcuInfo2, string> ecuValues, bool appendSuffix)
    {
        var settings = new Dictionary<string, string>();
        string name = provider.LookupKey;
        DeviceProfile ecmProfile;
        // The ECM's profile name, when present, replaces the provider's lookup key as the vehicle
        // name.
        if(provider.EcmEntry != null && profiles.TryGetValue(provider.EcmEntry, out ecmProfile) && ecmProfile.Name != null)
        {
            name = ecmProfile.Name;
        }
        if(appendSuffix)
        {
            name += StringTable.GetString(140842);
        }

        // Only ECUs with the default target type or Tcm are recorded. A provider with none of them
        // gets no per-ECU entries at all.
        EcuInfo2[] ecus = provider.Entries.Where(e => e.TargetEcuType == default(EcuType) || e.TargetEcuType == EcuType.Tcm).ToArray();

        settings.Add(StringTable.GetString(140881), StringTable.GetString(140872));
        settings.Add(StringTable.GetString(140834), AppHost.AppLabel);
        settings.Add(StringTable.GetString(140866), AppHost.AppVersion);
        settings.Add(StringTable.GetString(140889), name);
        if(extraValue != null)
        {
            settings.Add(StringTable.GetString(140918), extraValue);
        }

        // A single ECU gets unsuffixed keys (index 0). With several ECUs, keys are numbered from
        // 1. For example, three ECUs produce suffixes for indexes 1, 2 and 3, and none uses the
        // unsuffixed form.
        if(ecus.Length == 1)
        {
            EcuInfo2 ecu = ecus[0];
            DeviceProfile profile;
            // A missing profile or value simply stays null; AddEcuSettings handles both.
            profiles.TryGetValue(ecu, out profile);
            string ecuValue;
            ecuValues.TryGetValue(ecu, out ecuValue);
            AddEcuSettings(settings, 0, ecu, ecuValue, profile);
        }
        else if(ecus.Length > 1)
        {
            for(int i = 0; i < ecus.Length; i++)
            {
                int index = 1 + i;
                EcuInfo2 ecu = ecus[i];
                DeviceProfile profile;
                profiles.TryGetValue(ecu, out profile);
                string ecuValue;
                ecuValues.TryGetValue(ecu, out ecuValue);
                AddEcuSettings(settings, index, ecu, ecuValue, profile);
            }
        }
        return settings;
    }

    /// <summary>
    /// Writes one ECU's keys as prefix + suffix + field name. The name is always written. The
    /// readout value is written only for ECUs that support readout, with a placeholder when it is
    /// null. Profile details are written only for an enabled profile.
    /// </summary>
    private static void AddEcuSettings(Dictionary<string, string> settings, int index, EcuInfo2 ecu, string ecuValue, DeviceProfile profile)
    {
        string suffix = index != 0 ? string.Format(StringTable.GetString(140914), index) : "";
        settings.Add(StringTable.GetString(140909) + suffix + StringTable.GetString(140905), ecu.Name);
        if(ecu.SupportsReadout)
        {
            settings.Add(StringTable.GetString(140909) + suffix + StringTable.GetString(140899), ecuValue ?? StringTable.GetString(140956));
        }
        if(profile != null && profile.Enabled)
        {
            // Zero flags, a null payload and a null key are each left out rather than written as
            // empty values.
            if(profile.Flags != 0u)
            {
                settings.Add(StringTable.GetString(140909) + suffix + StringTable.GetString(140948), profile.Flags.ToString());
            }
            if(profile.Payload != null)
            {
                // BitConverter.ToString gives separated hex pairs; the Replace then removes a
                // string-table separator from that text.
                settings.Add(StringTable.GetString(140909) + suffix + StringTable.GetString(140931), BitConverter.ToString(profile.Payload).Replace(StringTable.GetString(140985), ""));
            }
            if(profile.Key != null)
            {
                settings.Add(StringTable.GetString(140909) + suffix + StringTable.GetString(140983), profile.Key.Serial.ToString(StringTable.GetString(140960)));
                settings.Add(StringTable.GetString(140909) + suffix + StringTable.GetString(141021), profile.Key.Date.ToString(StringTable.GetString(141003), CultureInfo.InvariantCulture));
                settings.Add(StringTable.GetString(140909) + suffix + StringTable.GetString(141001), profile.Key.Version.ToString());
                settings.Add(StringTable.GetString(140909) + suffix + StringTable.GetString(141046), profile.Key.Description);
            }
        }
    }

    /// <summary>
    /// Returns false only for two specific string-table version values; any other string, including
    /// an empty one, counts as supported.
    /// </summary>
    public static bool IsSupportedVersion(string version)
    {
        return version != StringTable.GetString(140581) && version != StringTable.GetString(140641);
    }

    /// <summary>
    /// Only keys ending in a string-table suffix are treated as dates. A value that fails the exact
    /// parse is replaced with a fixed placeholder; values under other keys pass through unchanged.
    /// </summary>
    public static string FormatDate(string key, string value)
    {
        if(key.EndsWith(StringTable.GetString(140716), StringComparison.InvariantCulture))
        {
            DateTime date;
            // A null format provider means the current culture is used for parsing, and the result
            // is shown in the current culture's default format.
            if(DateTime.TryParseExact(value, StringTable.GetString(140710), null, DateTimeStyles.None, out date))
            {
                return date.ToString();
            }
            return StringTable.GetString(140708);
        }
        return value;
    }

    /// <summary>
    /// Loads a performance file and renders its results, converted to name/value pairs, into an
    /// image tagged with the vehicle's short name. It returns the rendered bytes.
    /// </summary>
    public static byte[] ExportRomBytes(ValueEntry entry)
    {
        var perf = PerformanceFile.Load(entry.Label);
        NameValueCollection values = AccelerationTestRunner.ToNameValues(perf.Results);
        var renderer = new TableImageRenderer();
        return renderer.RenderTableImage(values, perf.VehicleShortName);
    }

    /// <summary>
    /// Builds a plain-text report in this order: fixed header lines, one line per property, a blank
    /// separator, then each ECU's name followed by one line per code and a trailing blank line.
    /// </summary>
    public static string BuildDtcsReport(ValueEntry entry)
    {
        var dtcs = DtcsFile.Load(entry.Label);
        var sb = new StringBuilder();
        sb.Append(StringTable.GetString(140757));
        sb.Append(StringTable.GetString(140744));
        sb.Append(StringTable.GetString(140795));
        foreach(KeyValuePair<string, string> pair in dtcs.PropertyMap)
        {
            sb.Append(pair.Key + StringTable.GetString(140786) + pair.Value + StringTable.GetString(140795));
        }
        sb.Append(StringTable.GetString(140795));

        EcuDtcGroup[] groups = dtcs.EcusDtcs;
        for(int i = 0; i < groups.Length; i++)
        {
            EcuDtcGroup group = groups[i];
            sb.Append(group.EcuName);
            sb.Append(StringTable.GetString(140795));
            EcuDtc[] codes = group.Dtcs;
            for(int j = 0; j < codes.Length; j++)
            {
                EcuDtc code = codes[j];
                sb.Append(string.Concat(new string[] { StringTable.GetString(140343), code.Code, StringTable.GetString(140340), code.Description, StringTable.GetString(140795) }));
            }
            sb.Append(StringTable.GetString(140795));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Writes results to a new timestamped Perf file; the caller's properties dictionary is stored
    /// as given.
    /// </summary>
    public static void WritePerfLog(string vehicleShortName, Dictionary<string, string> properties, PerfResults results)
    {
        string filePath = BuildFileName(FileKind.Perf);
        var perf = new PerformanceFile { Properties = properties, Results = results, VehicleShortName = vehicleShortName };
        perf.Save(filePath);
    }

    public static void WriteDtcsLog(Dictionary<string, string> properties, DtcReader reader, DtcReader.LoadResult[] results)
    {
        string filePath = BuildFileName(FileKind.Dtcs);
        // Only results that loaded successfully and have at least one code are kept, so ECUs with
        // no faults do not appear in the file. Each code is stored with the description
        // reader.DescribeCode gives for that ECU.
        EcuDtcGroup[] groups = results
            .Where(r => r.Status == DtcReader.LoadStatus.Loaded && r.Dtcs.Length != 0)
            .Select(r => new EcuDtcGroup
            {
                EcuName = r.Descriptor.Name,
                EcuType = r.Descriptor.TargetEcuType.ToString(),
                Dtcs = r.Dtcs.Select(code => new EcuDtc { Code = code.ToString(), Description = reader.DescribeCode(r.Descriptor, code) }).ToArray()
            })
            .ToArray();
        var dtcs = new DtcsFile { PropertyMap = properties, EcusDtcs = groups };
        dtcs.Save(filePath);
    }

    /// <summary>
    /// Filter used by ListFilesMatching. A package matches when its vehicle name is in the set and,
    /// if a profile name is requested, its stored profile name equals it. A package with no stored
    /// profile name still matches. Any failure to open or read the package excludes the file and is
    /// logged.
    /// </summary>
    private static bool AddRom(ValueEntry entry, IEnumerable<string> vehicleNames, string logProfileName)
    {
        try
        {
            using(var archive = PackageArchive.OpenFileVerified(entry.Label, StringTable.GetString(140354), 0, true))
            {
                string vehicleName = archive.GetText(StringTable.GetString(140406));
                if(!vehicleNames.Contains(vehicleName))
                {
                    return false;
                }
                string profileName;
                if(logProfileName != null && archive.TryGetText(StringTable.GetString(140400), out profileName) && profileName != logProfileName)
                {
                    return false;
                }
                return true;
            }
        }
        catch(Exception ex)
        {
            System.Diagnostics.Trace.TraceError(StringTable.GetString(140394) + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns the first RomDump whose two stored texts equal both arguments, or null. Missing
    /// texts read as null, so passing null matches packages lacking that text.
    /// </summary>
    public static ValueEntry FindRomDumpFile(string firstValue, string secondValue)
    {
        ValueEntry[] files = ListFiles(FileKind.RomDump);
        foreach(ValueEntry file in files)
        {
            try
            {
                using(var archive = PackageArchive.OpenFileVerified(file.Label, StringTable.GetString(140477), 0, true))
                {
                    string first;
                    string second;
                    archive.TryGetText(StringTable.GetString(140469), out first);
                    archive.TryGetText(StringTable.GetString(140465), out second);
                    if(first == firstValue && second == secondValue)
                    {
                        return file;
                    }
                }
            }
            catch(IOException ex)
            {
                System.Diagnostics.Trace.WriteLine(StringTable.GetString(140459) + ex.Message);
            }
        }
        return null;
    }

    /// <summary>
    /// Writes the selected entries into one zip at a fixed path in the asset cache and returns that
    /// path. Each call replaces the previous zip.
    /// </summary>
    public static string CreateZipArchive(ValueEntry[] entries)
    {
        string zipPath = Path.Combine(AppHost.AssetCacheDirectory, StringTable.GetString(140493));
        try
        {
            if(File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            using(ZipArchive zipArchive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach(ValueEntry entry in entries)
                {
                    string entryName = BuildDisplayName(entry);
                    FileKind kind = entry.Source;
                    // Log files are copied through CopyLog, which drops certain columns. Dtcs
                    // files are written as the text report. Any other kind throws, which removes
                    // the partial zip through the catch below.
                    if(kind == FileKind.Log)
                    {
                        ZipArchiveEntry zipEntry = zipArchive.CreateEntry(entryName);
                        using(Stream input = new FileStream(entry.Label, FileMode.Open, FileAccess.Read))
                        using(Stream output = zipEntry.Open())
                        {
                            CopyLog(input, output);
                        }
                    }
                    else if(kind == FileKind.Dtcs)
                    {
                        string report = BuildDtcsReport(entry);
                        ZipArchiveEntry zipEntry = zipArchive.CreateEntry(entryName);
                        using(Stream output = zipEntry.Open())
                        using(var writer = new StreamWriter(output))
                        {
                            writer.Write(report);
                        }
                    }
                    else
                    {
                        throw new Exception(StringTable.GetString(140483));
                    }
                }
            }
            return zipPath;
        }
        catch
        {
            File.Delete(zipPath);
            throw;
        }
    }

    /// <summary>
    /// Copies a table log while leaving out three named columns from the header and from every row.
    /// Settings metadata is written first, ahead of the header row.
    /// </summary>
    private static void CopyLog(Stream input, Stream output)
    {
        using(var reader = new TableReader(input))
        using(var writer = new TableWriter(output))
        {
            writer.WriteSettings(reader.Metadata);
            // Array.FindIndex returns -1 for a column that is absent, so that index never matches
            // and nothing extra is removed.
            int nameIndex = Array.FindIndex(reader.Columns, c => c == StringTable.GetString(141837));
            int typeIndex = Array.FindIndex(reader.Columns, c => c == StringTable.GetString(141824));
            int countIndex = Array.FindIndex(reader.Columns, c => c == StringTable.GetString(141874));
            // The filter uses the element's position rather than its value, so rows are cut by the
            // same indexes as the header. This assumes every row lines up with the header columns.
            Func<string, int, bool> keepColumn = (value, index) => index != nameIndex && index != typeIndex && index != countIndex;

            string[] columns = reader.Columns.Where(keepColumn).ToArray();
            writer.WriteRow(columns, false);

            string[] row;
            while((row = reader.ReadRow()) != null)
            {
                string[] values = row.Where(keepColumn).ToArray();
                writer.WriteRow(values, false);
            }
        }
    }

    /// <summary>
    /// Maps each kind to its file-name suffix, which is used both in search patterns and in new
    /// file names. Perf and Dtcs share the same suffix, so only their separate folders keep their
    /// listings apart.
    /// </summary>
    private static readonly IReadOnlyDictionary<FileKind, string> _typeMap = new Dictionary<FileKind, string>
    {
        [FileKind.Log] = StringTable.GetString(140526),
        [FileKind.Perf] = StringTable.GetString(142143),
        [FileKind.Dtcs] = StringTable.GetString(142143),
        [FileKind.Rom] = StringTable.GetString(142133),
        [FileKind.RomDump] = StringTable.GetString(142210),
        [FileKind.Delete2] = StringTable.GetString(142276),
        [FileKind.LogProfile] = StringTable.GetString(141841)
    };
}

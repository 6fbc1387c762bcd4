/*
 * Manages on-disk stores of saved files under Dispatcher.RootDirectory, with one folder per
 * ProcessingStep value and a separate log folder that is listed together with Step3.
 * EnsureDirectories creates the folders, ListFiles turns their contents into LoaderSettings, and
 * BuildTimestampedPath names new files after the current local time. Per-type readers supply
 * display names, descriptions and archive entry names: IniFile for Step0, XmlPerfFile for Step1,
 * XmlDtcsFile for Step2, and PackedArchive for Step3, Step4 and Step5. Save methods write new
 * Step1, Step2 and Step3 files, and CreateArchive bundles Step0 and Step2 files into a zip in the
 * cache directory. No state is shared between calls apart from the static extension table and the
 * file system itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EvbeFen;
using EvbeFen.Tools;
using EvbeFen.XmlFiles;

static class TuningFiles
{
    /// <summary>
    /// Public date-time pattern whose time part uses hyphens, so text formatted with it contains no
    /// colons. The methods below read their own formats from resource strings instead.
    /// </summary>
    public const string TimestampFormat = "yyyy-MM-dd HH-mm-ss";

    /// <summary>
    /// Each directory property is recomputed on every read, so it always follows the current
    /// Dispatcher.RootDirectory and never caches a path.
    /// </summary>
    public static string StockFilesDirectory { get { return Path.Combine(Dispatcher.RootDirectory, ResourceText.GetString(868565)); } }
    public static string CustomFilesDirectory { get { return Path.Combine(Dispatcher.RootDirectory, ResourceText.GetString(868552)); } }
    public static string DtcFilesDirectory { get { return Path.Combine(Dispatcher.RootDirectory, ResourceText.GetString(868551)); } }
    public static string MapFilesDirectory { get { return Path.Combine(Dispatcher.RootDirectory, ResourceText.GetString(868538)); } }
    /// <summary>
    /// The log folder sits two levels below the root, unlike the other folders, which sit directly
    /// under it.
    /// </summary>
    public static string LogFilesDirectory { get { return Path.Combine(Dispatcher.RootDirectory, ResourceText.GetString(868529), ResourceText.GetString(868532)); } }
    public static string ExportDirectory { get { return Path.Combine(Dispatcher.RootDirectory, ResourceText.GetString(868522)); } }
    public static string BackupDirectory { get { return Path.Combine(Dispatcher.RootDirectory, ResourceText.GetString(868517)); } }

    /// <summary>
    /// Extension per file type, used both as the search suffix in ListFiles and as the suffix of
    /// new file names. Step1 and Step2 share the same resource entry, so files of those two types
    /// are told apart only by their folders. A step with no key here throws KeyNotFoundException at
    /// the indexer before any switch default is reached.
    /// </summary>
    static readonly IReadOnlyDictionary<ProcessingStep, string> FileExtensions = new Dictionary<ProcessingStep, string>()
    {
        [ProcessingStep.Step0] = ResourceText.GetString(870259),
        [ProcessingStep.Step1] = ResourceText.GetString(870263),
        [ProcessingStep.Step2] = ResourceText.GetString(870263),
        [ProcessingStep.Step3] = ResourceText.GetString(870251),
        [ProcessingStep.Step4] = ResourceText.GetString(870241),
        [ProcessingStep.Step5] = ResourceText.GetString(870233),
    };

    /// <summary>
    /// Can be called repeatedly: folders that already exist are left untouched.
    /// </summary>
    public static void EnsureDirectories()
    {
        CreateFolder(StockFilesDirectory);
        CreateFolder(CustomFilesDirectory);
        CreateFolder(DtcFilesDirectory);
        CreateFolder(MapFilesDirectory);
        CreateFolder(LogFilesDirectory);
        CreateFolder(ExportDirectory);
        CreateFolder(BackupDirectory);
    }

    static void CreateFolder(string folder)
    {
        if(!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }

    /// <summary>
    /// Collects every file of one type as a LoaderSettings. For Step3 it also adds files from the
    /// log folder, which carry a true third argument, and it returns the whole set sorted by file
    /// name.
    /// </summary>
    public static LoaderSettings[] ListFiles(ProcessingStep fileType)
    {
        List<LoaderSettings> Files = new List<LoaderSettings>();
        // The pattern is a resource prefix followed by the type's extension, and it is passed to
        // Directory.GetFiles as a wildcard search pattern.
        string pattern = ResourceText.GetString(868511) + FileExtensions[fileType];

        string[] paths;
        switch (fileType)
        {
            case ProcessingStep.Step0:
                paths = GetFilesIfExists(StockFilesDirectory, pattern);
                break;
            case ProcessingStep.Step1:
                paths = GetFilesIfExists(CustomFilesDirectory, pattern);
                break;
            case ProcessingStep.Step2:
                paths = GetFilesIfExists(DtcFilesDirectory, pattern);
                break;
            case ProcessingStep.Step3:
                paths = GetFilesIfExists(MapFilesDirectory, pattern);
                break;
            case ProcessingStep.Step4:
                paths = GetFilesIfExists(ExportDirectory, pattern);
                break;
            case ProcessingStep.Step5:
                paths = GetFilesIfExists(BackupDirectory, pattern);
                break;
            default:
                throw new Exception(ResourceText.GetString(868496));
        }

        // Files from the type's main folder are created with the third argument false.
        foreach (string path in paths)
            Files.Add(new LoaderSettings(fileType, path, false));

        // Step3 also takes matching files from LogFilesDirectory and flags them with true, so
        // callers see both folders in one list.
        if (fileType == ProcessingStep.Step3)
        {
            var logs = GetFilesIfExists(LogFilesDirectory, pattern);
            foreach (var log in logs)
                Files.Add(new LoaderSettings(fileType, log, true));
        }

        // The comparison takes b before a, which gives descending order by bare file name,
        // ignoring case. Timestamp-named files therefore appear newest first, and files from the
        // main and log folders are interleaved by name rather than grouped by folder.
        Files.Sort((a, b) => string.Compare(Path.GetFileName(b.Name), Path.GetFileName(a.Name), StringComparison.InvariantCultureIgnoreCase));

        return Files.ToArray();
    }

    /// <summary>
    /// A missing folder yields an empty array instead of a DirectoryNotFoundException, so listing
    /// works before EnsureDirectories has run.
    /// </summary>
    static string[] GetFilesIfExists(string folder, string pattern)
    {
        if (!Directory.Exists(folder))
            return new string[0];

        return Directory.GetFiles(folder, pattern);
    }

    /// <summary>
    /// Filters the full Step3 list, including the log-folder files. Each file is opened as an
    /// archive, so the cost grows with the number of files.
    /// </summary>
    public static LoaderSettings[] ListMatchingFiles(IEnumerable<string> filterFileHashes, string vehicleName)
    {
        return ListFiles(ProcessingStep.Step3).Where((hf) => ShouldIncludeInImport(hf, filterFileHashes, vehicleName)).ToArray();
    }

    /// <summary>
    /// Returns total number of files of the given type
    /// </summary>
    public static int CountFiles(ProcessingStep fileType)
    {
        // Builds and sorts the complete list just to count it.
        return ListFiles(fileType).Length;
    }

    /// <summary>
    /// Deletes a File
    /// </summary>
    public static void DeleteFile(LoaderSettings file)
    {
        // Deletes the path held in Name. File.Delete raises no error when the file is already
        // gone.
        File.Delete(file.Name);
    }

    /// <summary>
    /// Saves file to storage
    /// </summary>
    /// <param name="fileType">Type for the file</param>
    /// <param name="srcPath">Filepath of the file to be saved</param>
    public static void ImportFile(ProcessingStep fileType, string srcPath)
    {
        if (srcPath == null)
            throw new ArgumentNullException(ResourceText.GetString(868487));

        // The source is opened read-only and closed as soon as the copy finishes. Because
        // SaveStream accepts only Step3, any other fileType throws after the file has been opened.
        using (Stream src = new FileStream(srcPath, FileMode.Open, FileAccess.Read))
            SaveStream(fileType, src);
    }

    public static void SaveStream(ProcessingStep fileType, Stream stream)
    {
        if(stream == null)
            throw new ArgumentNullException(ResourceText.GetString(868478));

        // Step3 is the only type that can be stored from a raw stream. Every other type ends in
        // ArgumentOutOfRangeException.
        if (fileType == ProcessingStep.Step3)
        {
            // The destination name is generated from the current time, and FileMode.Create
            // replaces any file already at that path. The stream is copied from its current
            // position to its end.
            using (Stream dst = new FileStream(BuildTimestampedPath(fileType), FileMode.Create, FileAccess.Write))
                stream.CopyTo(dst);
        }
        else
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(868459));
        }
    }

    /// <summary>
    /// Generates the output path corresponding to a given type of file
    /// </summary>
    public static string BuildTimestampedPath(ProcessingStep fileType)
    {
        // Uses local time. ParseTimestamp reads names back with AssumeLocal, which keeps the two
        // directions consistent.
        DateTime time = DateTime.Now;
        string basename = time.ToString(ResourceText.GetString(868450));
        string ext = FileExtensions[fileType];

        string folder;
        switch (fileType)
        {
            case ProcessingStep.Step0:
                folder = StockFilesDirectory;
                break;
            case ProcessingStep.Step1:
                folder = CustomFilesDirectory;
                break;
            case ProcessingStep.Step2:
                folder = DtcFilesDirectory;
                break;
            case ProcessingStep.Step3:
                folder = MapFilesDirectory;
                break;
            case ProcessingStep.Step4:
                folder = ExportDirectory;
                break;
            case ProcessingStep.Step5:
                folder = BackupDirectory;
                break;
            default:
                throw new Exception(ResourceText.GetString(868438));
        }

        // The final name is the formatted time, a resource separator and the type's extension,
        // placed in the type's folder.
        return Path.Combine(folder, basename + ResourceText.GetString(868413) + ext);
    }

    /// <summary>
    /// Throws FormatException when the name does not match the pattern exactly. The null provider
    /// means the current culture is used.
    /// </summary>
    public static DateTime ParseTimestamp(string fileNameWithoutExtension)
    {
        return DateTime.ParseExact(fileNameWithoutExtension, ResourceText.GetString(868415), null, DateTimeStyles.AssumeLocal);
    }

    /// <summary>
    /// Always assigns both outputs. If anything throws, Name falls back to the bare file name and
    /// Description becomes null, which callers can tell apart from the empty Description returned
    /// for unknown types.
    /// </summary>
    public static void ExtractFileInfo(LoaderSettings hrfile, out string Name, out string Description)
    {
        try
        {
            string baseName = Path.GetFileNameWithoutExtension(hrfile.Name);
            switch (hrfile.Source)
            {
                case ProcessingStep.Step0:
                case ProcessingStep.Step1:
                case ProcessingStep.Step2:
                {
                    // Step0 to Step2 names are timestamps. A file whose base name does not parse
                    // throws here and ends in the catch fallback.
                    Name = FormatTimestamp(baseName);
                    Description = ConstructDescription(hrfile);
                    break;
                }
                case ProcessingStep.Step3:
                {
                    // The archive is disposed before the empty-name check below runs.
                    using (PackedArchive archive = PackedArchive.OpenFile(hrfile.Name, true))
                    {
                        Name = archive.GetString(ResourceText.GetString(868387));
                        string originalName = archive.GetString(ResourceText.GetString(868376));
                        // DateTime.Parse uses the current culture, so stored text in another
                        // culture's format can throw and trigger the fallback.
                        DateTime timestamp = DateTime.Parse(archive.GetString(ResourceText.GetString(868382)));
                        // The checksum entry is optional. When present, its first four bytes are
                        // read as a little-endian unsigned 32-bit value and shown in decimal.
                        archive.TryGetBytes(ResourceText.GetString(868374), out byte[] checksumBytes);
                        string checksum = checksumBytes == null ? null : EndianConverter.ReadUInt32Alt(checksumBytes, Endian.Little, 0).ToString();

                        if (checksum != null)
                            Description = string.Join(ResourceText.GetString(868364), originalName, timestamp.ToString(), ResourceText.GetString(868352) + checksum);
                        else
                            Description = string.Join(ResourceText.GetString(868364), originalName, timestamp.ToString());
                    }

                    // Only an empty stored name gets the resource default. A null name is kept as
                    // is.
                    if (Name == "")
                        Name = ResourceText.GetString(868859);
                    break;
                }
                case ProcessingStep.Step4:
                {
                    // Step4 and Step5 take their displayed name from the file name, but read their
                    // description from inside the archive.
                    Name = FormatTimestamp(baseName);
                    using (PackedArchive archive = PackedArchive.OpenFile(hrfile.Name, true))
                    {
                        string first = archive.GetString(ResourceText.GetString(868376));
                        string second = archive.GetString(ResourceText.GetString(868854));
                        Description = string.Join(ResourceText.GetString(868364), first, second);
                    }
                    break;
                }
                case ProcessingStep.Step5:
                {
                    Name = FormatTimestamp(baseName);
                    using (PackedArchive archive = PackedArchive.OpenFile(hrfile.Name, true))
                        Description = archive.GetString(ResourceText.GetString(868842));
                    break;
                }
                default:
                {
                    // Any other source shows the file name with its extension and an empty
                    // description.
                    Name = Path.GetFileName(hrfile.Name);
                    Description = "";
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // Logs the failure and degrades to the file name, so one bad file does not break a
            // listing.
            Trace.TraceError(ResourceText.GetString(868832) + ex.Message);
            Name = Path.GetFileName(hrfile.Name);
            Description = null;
        }
    }

    /// <summary>
    /// Re-renders a timestamp file name in the display format. It throws on names that are not
    /// timestamps.
    /// </summary>
    static string FormatTimestamp(string fileNameWithoutExtension)
    {
        return ParseTimestamp(fileNameWithoutExtension).ToString(ResourceText.GetString(868800));
    }

    /// <summary>
    /// Returns an empty string for sources it does not handle, and null when loading or copying the
    /// properties fails. A duplicate non-null key makes Dictionary.Add throw, which also leads to
    /// null.
    /// </summary>
    static string ConstructDescription(LoaderSettings hrfile)
    {
        Dictionary<string, string> properties;
        try
        {
            switch (hrfile.Source)
            {
                case ProcessingStep.Step0:
                {
                    properties = new IniFile(hrfile.Name).Values;
                    break;
                }
                case ProcessingStep.Step1:
                {
                    XmlPerfFile perfFile = XmlPerfFile.Load(hrfile.Name);
                    properties = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> pair in perfFile.Properties)
                    {
                        // Entries with a null key are skipped, because a Dictionary cannot hold
                        // them.
                        if (pair.Key != null)
                            properties.Add(pair.Key, pair.Value);
                    }
                    break;
                }
                case ProcessingStep.Step2:
                {
                    XmlDtcsFile dtcFile = XmlDtcsFile.Load(hrfile.Name);
                    properties = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> pair in dtcFile.Properties)
                    {
                        if (pair.Key != null)
                            properties.Add(pair.Key, pair.Value);
                    }
                    break;
                }
                default:
                {
                    return "";
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(ResourceText.GetString(868802) + ex.Message);
            return null;
        }

        // Description parts in order: one named property if present, the indexed values if any,
        // then the file size. They are joined with a resource separator.
        var stringArray = new List<string>();

        if (properties.TryGetValue(ResourceText.GetString(868728), out string str))
        {
            stringArray.Add(str);
        }

        string indexed = JoinIndexedValues(properties);
        if (indexed != null)
            stringArray.Add(indexed);

        // FileInfo.Length sits outside the try block, so a file that vanishes here throws to the
        // caller. ExtractFileInfo turns that into its fallback.
        stringArray.Add(SizeFormatter.Format((ulong)new FileInfo(hrfile.Name).Length));

        return String.Join(ResourceText.GetString(868720), stringArray);
    }

    /// <summary>
    /// Produces the entry name that CreateArchive uses inside the zip. Step3, Step5 and unknown
    /// sources fall through to the bare file name.
    /// </summary>
    public static string BuildCsvLine(LoaderSettings file)
    {
        switch (file.Source)
        {
            case ProcessingStep.Step0:
            {
                Dictionary<string, string> values = new IniFile(file.Name).Values;
                var parts = new List<string>();
                string primary = GetPrimaryValue(values);

                // A marked file shows the marker text in place of its primary value, never both.
                if (IsMarked(values))
                    parts.Add(ResourceText.GetString(868724));
                else if (primary != null)
                    parts.Add(primary);

                string indexed = JoinIndexedValues(values);
                if (indexed != null)
                    parts.Add(indexed);

                parts.Add(Path.GetFileName(file.Name));
                return String.Join(ResourceText.GetString(868715), parts);
            }
            case ProcessingStep.Step1:
            {
                Dictionary<string, string> resultsDict = XmlPerfFile.Load(file.Name).Properties;
                var parts = new List<string>();

                // Step1 lines contain only the optional marker, a fixed label and the base name
                // with a resource suffix.
                if (IsMarked(resultsDict))
                    parts.Add(ResourceText.GetString(868724));

                parts.Add(ResourceText.GetString(868719));
                parts.Add(Path.GetFileNameWithoutExtension(file.Name) + ResourceText.GetString(868691));
                return String.Join(ResourceText.GetString(868715), parts);
            }
            case ProcessingStep.Step2:
            {
                Dictionary<string, string> props = XmlDtcsFile.Load(file.Name).Properties;
                var parts = new List<string>();
                string primary = GetPrimaryValue(props);

                if (IsMarked(props))
                    parts.Add(ResourceText.GetString(868724));
                else if (primary != null)
                    parts.Add(primary);

                parts.Add(ResourceText.GetString(868694));
                parts.Add(Path.GetFileNameWithoutExtension(file.Name) + ResourceText.GetString(868674));
                return String.Join(ResourceText.GetString(868715), parts);
            }
            // Step4 entry names combine two archive strings with the file name.
            case ProcessingStep.Step4:
            {
                var parts = new List<string>();
                using (PackedArchive archive = PackedArchive.OpenFile(file.Name, true))
                {
                    parts.Add(archive.GetString(ResourceText.GetString(868665)));
                    parts.Add(archive.GetString(ResourceText.GetString(868671)));
                }
                parts.Add(Path.GetFileName(file.Name));
                return String.Join(ResourceText.GetString(868715), parts);
            }
        }

        return Path.GetFileName(file.Name);
    }

    /// <summary>
    /// Reads one property under the same key for every supported type, returning null when it is
    /// absent. Step3, Step5 and unknown sources throw.
    /// </summary>
    public static string ReadDescription(LoaderSettings file)
    {
        switch (file.Source)
        {
            case ProcessingStep.Step0:
            {
                new IniFile(file.Name).Values.TryGetValue(ResourceText.GetString(868659), out string result);
                return result;
            }
            case ProcessingStep.Step1:
            {
                XmlPerfFile.Load(file.Name).Properties.TryGetValue(ResourceText.GetString(868659), out string result);
                return result;
            }
            case ProcessingStep.Step2:
            {
                XmlDtcsFile.Load(file.Name).Properties.TryGetValue(ResourceText.GetString(868659), out string result);
                return result;
            }
            case ProcessingStep.Step4:
            {
                using (PackedArchive archive = PackedArchive.OpenFile(file.Name, true))
                {
                    archive.TryGetString(ResourceText.GetString(868659), out string result);
                    return result;
                }
            }
            default:
            {
                throw new Exception(ResourceText.GetString(868663));
            }
        }
    }

    /// <summary>
    /// Returns null when the key is missing.
    /// </summary>
    static string GetPrimaryValue(Dictionary<string, string> values)
    {
        values.TryGetValue(ResourceText.GetString(868637), out string value);
        return value;
    }

    /// <summary>
    /// A single combined key takes priority. Otherwise numbered keys are read from 1 upward until
    /// the first missing number. For example, with keys for 1, 2 and 4, only 1 and 2 are joined,
    /// and 4 is ignored because 3 is missing.
    /// </summary>
    static string JoinIndexedValues(Dictionary<string, string> values)
    {
        if (values.TryGetValue(ResourceText.GetString(868625), out string value))
            return value;

        StringBuilder builder = new StringBuilder();
        for (int index = 1; values.TryGetValue(string.Format(ResourceText.GetString(868621), index), out value); index++)
        {
            // The separator is added only after non-empty text, so empty values add nothing. If
            // every value is empty, or key 1 is absent, the method returns null.
            if (builder.Length > 0)
                builder.Append(ResourceText.GetString(868619));

            builder.Append(value);
        }

        return builder.Length != 0 ? builder.ToString() : null;
    }

    /// <summary>
    /// True only when the key exists and its value ends with the resource suffix, compared with the
    /// invariant culture.
    /// </summary>
    static bool IsMarked(Dictionary<string, string> values)
    {
        return values.TryGetValue(ResourceText.GetString(870139), out string value)
            && value.EndsWith(ResourceText.GetString(870131), StringComparison.InvariantCulture);
    }

    /// <summary>
    /// Builds a flat key/value map describing a profile and its modules. Dictionary.Add is used
    /// throughout, so a repeated key throws ArgumentException.
    /// </summary>
    public static Dictionary<string, string> BuildMetadata(EcuProfile profile, IReadOnlyDictionary<EcuDefinition, ImageDescriptor> images, string comment, IReadOnlyDictionary<EcuDefinition, string> versions, bool appendSuffix)
    {
        var metadata = new Dictionary<string, string>();

        string profileName = profile.ProfileCode;
        // The ECM image name replaces the profile code only when the ECM exists, has an image, and
        // that image has a name.
        if (profile.Ecm != null && images.TryGetValue(profile.Ecm, out ImageDescriptor ecmImage) && ecmImage.Name != null)
            profileName = ecmImage.Name;

        if (appendSuffix)
            profileName += ResourceText.GetString(870120);

        // Keeps modules whose EcuType is the enum default or Tcm. Only these receive per-module
        // keys.
        EcuDefinition[] modules = profile.Modules.Where(ecu => ecu.EcuType == default(EcuType) || ecu.EcuType == EcuType.Tcm).ToArray();

        metadata.Add(ResourceText.GetString(870099), ResourceText.GetString(870090));
        metadata.Add(ResourceText.GetString(870112), Dispatcher.Version);
        metadata.Add(ResourceText.GetString(870080), Dispatcher.AppName);
        metadata.Add(ResourceText.GetString(870107), profileName);

        if (comment != null)
            metadata.Add(ResourceText.GetString(870076), comment);

        // One module gets unnumbered keys (index 0, empty suffix). Two or more are numbered from
        // 1, so modules[0] and modules[1] use 1 and 2. With no modules, no module keys are added.
        if (modules.Length == 1)
        {
            EcuDefinition module = modules[0];
            // A module missing from either dictionary gets null there, which AddModuleMetadata
            // handles.
            images.TryGetValue(module, out ImageDescriptor image);
            versions.TryGetValue(module, out string version);
            AddModuleMetadata(metadata, 0, module, version, image);
        }
        else if (modules.Length > 1)
        {
            for (int i = 0; i < modules.Length; i++)
            {
                int number = 1 + i;
                EcuDefinition module = modules[i];
                images.TryGetValue(module, out ImageDescriptor image);
                versions.TryGetValue(module, out string version);
                AddModuleMetadata(metadata, number, module, version, image);
            }
        }

        return metadata;
    }

    static void AddModuleMetadata(Dictionary<string, string> metadata, int index, EcuDefinition module, string version, ImageDescriptor image)
    {
        // Index 0 means no suffix. Other indexes are formatted into a resource pattern, keeping
        // keys distinct between modules.
        string suffix = index == 0 ? "" : string.Format(ResourceText.GetString(870064), index);

        metadata.Add(ResourceText.GetString(870071) + suffix + ResourceText.GetString(870059), module.ShortName);

        // The version key is written only for modules that require a seed key. A missing version
        // is replaced by resource text.
        if (module.RequiresSeedKey)
            metadata.Add(ResourceText.GetString(870071) + suffix + ResourceText.GetString(870049), version ?? ResourceText.GetString(870054));

        // The size, data and header keys are written only for compressed images.
        if (image == null || !image.IsCompressed)
            return;

        // A size of 0 is treated as unknown and omitted.
        if (image.Size != 0)
            metadata.Add(ResourceText.GetString(870071) + suffix + ResourceText.GetString(870046), image.Size.ToString());

        // BitConverter.ToString renders each byte as two uppercase hex digits joined by hyphens.
        // Replace then removes one substring from that text.
        if (image.Data != null)
            metadata.Add(ResourceText.GetString(870071) + suffix + ResourceText.GetString(870017), BitConverter.ToString(image.Data).Replace(ResourceText.GetString(870011), ""));

        // The four header-based keys are written only when a header exists.
        if (image.Header == null)
            return;

        metadata.Add(ResourceText.GetString(870071) + suffix + ResourceText.GetString(870013), image.Header.Checksum.ToString(ResourceText.GetString(869986)));
        metadata.Add(ResourceText.GetString(870071) + suffix + ResourceText.GetString(869960), image.Header.Timestamp.ToString(ResourceText.GetString(869946)));
        metadata.Add(ResourceText.GetString(870071) + suffix + ResourceText.GetString(869991), image.Header.Version.ToString());
        metadata.Add(ResourceText.GetString(870071) + suffix + ResourceText.GetString(869948), image.Header.Label);
    }

    /// <summary>
    /// Returns false only for the two recognised resource strings. Null and every other value give
    /// true.
    /// </summary>
    public static bool IsPlaceholderValue(string value)
    {
        if (value == null)
            return true;

        if (value == ResourceText.GetString(869923) || value == ResourceText.GetString(869914))
            return false;

        return true;
    }

    /// <summary>
    /// Only keys ending with the resource suffix are treated as dates. All other values pass
    /// through unchanged.
    /// </summary>
    public static string FormatDateOrDefault(string key, string value)
    {
        if (!key.EndsWith(ResourceText.GetString(869909), StringComparison.InvariantCulture))
            return value;

        // A date that parses is re-rendered in the current culture's default format. A date that
        // does not parse is replaced by fixed resource text rather than its raw value.
        if (DateTime.TryParseExact(value, ResourceText.GetString(869899), null, DateTimeStyles.None, out DateTime date))
            return date.ToString();

        return ResourceText.GetString(869901);
    }

    /// <summary>
    /// Loads a Step1 file, converts its results into name/value pairs and renders them to PNG bytes
    /// labelled with the vehicle short name.
    /// </summary>
    public static byte[] BuildPerfPayload(LoaderSettings file)
    {
        var backup = XmlPerfFile.Load(file.Name);
        NameValueCollection settings = PerfRunner.ToNameValues(backup.Results);
        ImageRenderer resultsReader = new ImageRenderer();
        return resultsReader.RenderPng(settings, backup.VehicleShortName);
    }

    /// <summary>
    /// Plain-text report: three resource header pieces, one line per property, then a block per ECU
    /// with its name and one line per code, each block followed by a separator line.
    /// </summary>
    public static string BuildDtcReport(LoaderSettings file)
    {
        XmlDtcsFile dtcFile = XmlDtcsFile.Load(file.Name);

        StringBuilder builder = new StringBuilder();
        builder.Append(ResourceText.GetString(870394));
        builder.Append(ResourceText.GetString(870377));
        builder.Append(ResourceText.GetString(870372));

        foreach (KeyValuePair<string, string> pair in dtcFile.Properties)
            builder.Append(pair.Key + ResourceText.GetString(870361) + pair.Value + ResourceText.GetString(870372));

        builder.Append(ResourceText.GetString(870372));

        foreach (XmlEcuDtcs ecu in dtcFile.EcusDtcs)
        {
            builder.Append(ecu.EcuName);
            builder.Append(ResourceText.GetString(870372));

            foreach (XmlEcuDtc dtc in ecu.Dtcs)
                builder.Append(ResourceText.GetString(870362) + dtc.Code + ResourceText.GetString(870367) + dtc.Description + ResourceText.GetString(870372));

            builder.Append(ResourceText.GetString(870372));
        }

        return builder.ToString();
    }

    public static void SavePerfFile(string vehicleShortName, Dictionary<string, string> properties, PerfResults results)
    {
        // The file name comes from the current time in the Step1 folder.
        string path = BuildTimestampedPath(ProcessingStep.Step1);
        XmlPerfFile file = new XmlPerfFile()
        {
            Properties = properties,
            Results = results,
            VehicleShortName = vehicleShortName
        };

        file.Save(path);
    }

    /// <summary>
    /// Writes a Step2 file that includes only ECUs whose load status is Loaded and which returned
    /// at least one code.
    /// </summary>
    public static void SaveDtcFile(Dictionary<string, string> properties, ResourceLoader loader, ResourceLoader.LoadResult[] ecus)
    {
        string path = BuildTimestampedPath(ProcessingStep.Step2);
        XmlDtcsFile file = new XmlDtcsFile()
        {
            Properties = properties,
            EcusDtcs = ecus.Where(ecu => ecu.Status == ResourceLoader.LoadStatus.Loaded && ecu.Chunks.Length != 0).Select(ecu => new XmlEcuDtcs()
            {
                EcuName = ecu.Entry.ShortName,
                EcuType = ecu.Entry.FamilyName,
                Dtcs = ecu.Chunks.Select(code =>
                {
                    // Each code keeps its string form and gets its description from
                    // loader.ResolveName for that ECU entry.
                    return new XmlEcuDtc()
                    {
                        Code = code.ToString(),
                        Description = loader.ResolveName(ecu.Entry, code)
                    };
                }).ToArray()
            }).ToArray()
        };

        file.Save(path);
    }

    /// <summary>
    /// Includes a file when its stored hash is in filterFileHashes. When vehicleName is given and
    /// the archive stores a name, the two names must also match. An archive with no stored name
    /// passes that check.
    /// </summary>
    static bool ShouldIncludeInImport(LoaderSettings file, IEnumerable<string> filterFileHashes, string vehicleName)
    {
        try
        {
            using (PackedArchive archive = PackedArchive.OpenFile(file.Name, true))
            {
                string fileHash = archive.GetString(ResourceText.GetString(870353));
                if (!filterFileHashes.Contains(fileHash))
                {
                    return false;
                }

                if (vehicleName != null && archive.TryGetString(ResourceText.GetString(870359), out string name) && name != vehicleName)
                {
                    return false;
                }

                return true;
            }
        }
        catch (Exception ex)
        {
            // Unreadable or incomplete archives are logged and excluded instead of aborting the
            // whole listing.
            Trace.TraceError(ResourceText.GetString(870349) + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Scans Step4 files in ListFiles order, which is name descending, and returns the first whose
    /// two stored strings equal the expected pair. It returns null when none match. This method has
    /// no try block, so an archive that fails to open throws to the caller.
    /// </summary>
    public static LoaderSettings FindMatchingFile(string expectedFirst, string expectedSecond)
    {
        LoaderSettings[] files = ListFiles(ProcessingStep.Step4);
        foreach (LoaderSettings file in files)
        {
            using (PackedArchive archive = PackedArchive.OpenFile(file.Name, true))
            {
                string first = archive.GetString(ResourceText.GetString(870296));
                string second = archive.GetString(ResourceText.GetString(870300));
                if (first == expectedFirst && second == expectedSecond)
                    return file;
            }
        }

        return null;
    }

    public static string CreateArchive(LoaderSettings[] files)
    {
        // Always uses the same path in the cache directory, so each call replaces the previous
        // archive.
        string archivePath = Path.Combine(Dispatcher.CacheDirectory, ResourceText.GetString(870290));
        try
        {
            if (File.Exists(archivePath))
                File.Delete(archivePath);

            using (ZipArchive zip = ZipFile.Open(archivePath, ZipArchiveMode.Create))
            {
                foreach (LoaderSettings file in files)
                {
                    // Entry names come from BuildCsvLine, so a name reflects the file's properties
                    // as well as its path.
                    string entryName = BuildCsvLine(file);
                    ProcessingStep fileType = file.Source;

                    // Step0 files are copied as CSV with some columns removed, and Step2 files
                    // become text reports. Any other type aborts the whole archive.
                    if (fileType == ProcessingStep.Step0)
                    {
                        ZipArchiveEntry entry = zip.CreateEntry(entryName);
                        using (Stream src = new FileStream(file.Name, FileMode.Open, FileAccess.Read))
                        using (Stream dst = entry.Open())
                            CopyCsv(src, dst);
                    }
                    else if (fileType == ProcessingStep.Step2)
                    {
                        string report = BuildDtcReport(file);
                        using (Stream dst = zip.CreateEntry(entryName).Open())
                        using (StreamWriter writer = new StreamWriter(dst))
                            writer.Write(report);
                    }
                    else
                    {
                        throw new Exception(ResourceText.GetString(870284));
                    }
                }
            }

            return archivePath;
        }
        catch
        {
            // By the time this runs, the using block has already disposed the zip, so the partial
            // file is closed and can be deleted before the exception is rethrown.
            File.Delete(archivePath);
            throw;
        }
    }

    /// <summary>
    /// Copies CSV metadata, headers and rows while dropping up to three named columns.
    /// </summary>
    static void CopyCsv(Stream input, Stream output)
    {
        using (CsvReader reader = new CsvReader(input))
        using (CsvWriter writer = new CsvWriter(output))
        {
            writer.WriteMetadata(reader.Metadata);

            // FindIndex returns -1 for a header that is absent, which matches no real column, so
            // that name excludes nothing.
            int firstIndex = Array.FindIndex(reader.Headers, header => header == ResourceText.GetString(870224));
            int secondIndex = Array.FindIndex(reader.Headers, header => header == ResourceText.GetString(870223));
            int thirdIndex = Array.FindIndex(reader.Headers, header => header == ResourceText.GetString(870205));

            // Filters by position. The same index test is applied to the header row and to every
            // data row, which keeps them aligned.
            Func<string, int, bool> keepColumn = (value, index) => index != firstIndex && index != secondIndex && index != thirdIndex;

            writer.WriteRow(reader.Headers.Where(keepColumn).ToArray(), false);

            string[] row;
            // Rows are read until ReadRow returns null.
            while ((row = reader.ReadRow()) != null)
                writer.WriteRow(row.Where(keepColumn).ToArray(), false);
        }
    }
}

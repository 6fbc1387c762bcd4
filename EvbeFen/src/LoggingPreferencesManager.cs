/*
 * Runs one shared vehicle session that sets up ECU logging and stores the user's log choices. The
 * constructor registers a table of parameter-map names to handler types and loads the settings.
 * InitializeAsync connects to the vehicle, reads interface info, calibration IDs and images, then
 * fills logParamsByEcu for each catalog module. The feature checks, ECU selection and parameter
 * lists all read logParamsByEcu. Log selections are saved per profile as XML under
 * PreferencesDirectory and restored from that file, or else from the default ECU's LogByDefault
 * parameters. OnInitialized clears the parameter table, so InitializeAsync must run again before
 * GetLogParams is used.
 */
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.Telemetry;
using EvbeFen.XmlFiles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// ActiveRecord, Catalog, CalibrationIds, Records, Settings and the session flags come from
/// VehicleSessionBase and are read throughout.
/// </summary>
class LoggingPreferencesManager : VehicleSessionBase<DrareTo.Settings>
{
    /// <summary>
    /// Singleton: the private constructor runs once, on first access, and loads settings and
    /// registers handlers at that point.
    /// </summary>
    public static LoggingPreferencesManager Instance { get; } = new LoggingPreferencesManager();

    /// <summary>
    /// The first element is null, so any code that indexes or searches this array must handle a
    /// null entry.
    /// </summary>
    public static readonly string[] DemoVehicles = new[]
    {
        null,

        "com.evbefen.firmwareflasher",
        "com.android.chrome",
        "com.android.htmlviewer",
        "com.fiat.uconnect",
        "com.google.earth"
    };

    /// <summary>
    /// Both names prefer the active record's Name and fall back to the catalog, title here and code
    /// below; the result is null when both are missing.
    /// </summary>
    public string VehicleName => ActiveRecord?.Name ?? Catalog?.ProfileTitle;
    public string VehicleShortName => ActiveRecord?.Name ?? Catalog?.ProfileCode;
    /// <summary>
    /// Rebuilt from Dispatcher.FolderPath on every read; LoadPreferences checks for this directory
    /// and SavePreferences creates it.
    /// </summary>
    public static string PreferencesDirectory => Path.Combine(Dispatcher.FolderPath, "Android/data/com.evbefen.drareto/Files");

    /// <summary>
    /// Assigned in OnReset through CreateTelemetryPipeline; SendTelemetry expects a reset to have
    /// happened first.
    /// </summary>
    private TelemetryPipeline telemetryPipeline;
    public const string EcuConnectFaqUrl = "https://www.evbefen.com/ecu-connect-faq";
    public const string PrivacyPolicyUrl = "https://www.evbefen.com/privacy";

    /// <summary>
    /// Filled by LoadLogParams with one entry per catalog module and emptied by OnInitialized;
    /// GetLogParams indexes it directly, so an ECU that was never loaded throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<EcuDefinition, LogParam[]> logParamsByEcu = new Dictionary<EcuDefinition, LogParam[]>();
    private readonly IReadOnlyDictionary<string, Type> handlerTypes;

    private LoggingPreferencesManager()
    {
        // Keys are parameter-map names and values are handler types; the whole table is passed to
        // HandlerRegistry.RegisterAll at the end of the constructor.
        var allParamMaps = new Dictionary<string, Type>
        {
            ["Evo_Admin_Map_1_8T_VF36"] = typeof(GpsCsvLogger),
            ["Evo_Admin_Map_1_8T_VF39"] = typeof(MapSwitchHandler),
            ["Evo_Admin_Map_1_8T_VF40"] = typeof(SignalChannel),
            ["Evo_Admin_Map_2_0T"] = typeof(PageViewModel),
            ["Evo_Admin_Map_2_0T_VF44_46"] = typeof(ChartSeries),
            ["Evo_Admin_Map_2_0T_VF50"] = typeof(ValetModeHandler),
            ["Evo_Admin_Map_2_0T_VF52"] = typeof(PageProcessor),
            ["Evo_Admin_Map_2_0T_VF54"] = typeof(SmartCardSession),
            ["Evo_Admin_Map_2_0T_VF56"] = typeof(ValueMonitor),
            ["Evo_Admin_Map_2_0T_VF57"] = typeof(TcmDataReader),
            ["Evo_Admin_Map_2_0T_VF59"] = typeof(TpmsReader),
            ["Evo_Admin_Map_2_0T_VF60"] = typeof(StatusReporter),
            ["Evo_Admin_Map_2_0T_VF58_ES_USDM"] = typeof(ResourceLoader),
            ["Evo_Admin_Map_2_0T_VF58_EU_RDE"] = typeof(ProfileSynchronizer),
            ["Evo_Combo_Map_1_8T_VF36"] = typeof(DeviceInitializer),
            ["Evo_Combo_Map_1_8T_VF39"] = typeof(DeviceProbe),
            ["Evo_Combo_Map_1_8T_VF40"] = typeof(PerfRunner),
            ["Evo_Combo_Map_2_0T"] = typeof(DashboardFileStore),
            ["Evo_Combo_Map_2_0T_VF44_46"] = typeof(StatusMonitor),
            ["Evo_Combo_Map_2_0T_VF50"] = typeof(MalfunctionIndicatorMonitor),
            ["Evo_Combo_Map_2_0T_VF52"] = typeof(TestRunner),
            ["Evo_Combo_Map_2_0T_VF54"] = typeof(DrareTo.Droid.PageCache3),
            ["Evo_Combo_Map_2_0T_VF57"] = typeof(DataLogger),
        };
        handlerTypes = allParamMaps;

        RomPatcher.WorkDirectory = Dispatcher.TemporaryDir;

        // Settings must be loaded before the next line copies UseResourceUpdates from it.
        Settings = DrareTo.Settings.Load();
        Dispatcher.UseResourceUpdates = Settings.UseResourceUpdates;

        HandlerRegistry.RegisterAll(handlerTypes);
    }

    /// <summary>
    /// Each reset runs the base reset first and then replaces the telemetry pipeline with a new
    /// started one.
    /// </summary>
    public override void OnReset()
    {
        base.OnReset();

        CreateTelemetryPipeline();
    }

    private void CreateTelemetryPipeline()
    {
        var tempDir = Path.Combine(Dispatcher.FolderPath, "Temp");
        // CreateDirectory does nothing if the folder exists, so repeated resets reuse the same
        // Temp folder and Pmi.xml path.
        Directory.CreateDirectory(tempDir);
        var pmi = Path.Combine(tempDir, "Pmi.xml");

        // Plain concatenation puts the version after the extension: PackageName "p" and Version
        // "2" give "p/EcuConnectLansavex.apk2".
        string apkSavePath = Dispatcher.PackageName + "/EcuConnectLansavex.apk" + Dispatcher.Version;

        telemetryPipeline = new TelemetryPipeline(apkSavePath, Dispatcher.Version, pmi);
        telemetryPipeline.Start();
    }

    public StressTest CreateStressTest()
    {
        // The cast throws InvalidCastException if the active session is not a SecureChannel.
        return new StressTest((SecureChannel)ActiveSession);
    }

    public async Task InitializeAsync(StatusHandler progress, CancellationToken cancellationToken)
    {
        // Runs before anything is timed or reported, so the base session is ready for the vehicle
        // selection below.
        EnsureInitialised();
        var sw = new Stopwatch();

        progress?.Invoke("Connecting to ECU", -1, true);

        // The stopwatch covers only ApplyVehicleSelection; its elapsed time goes into the report
        // at the end.
        sw.Start();

        await Task.Run(() => ApplyVehicleSelection(cancellationToken));

        sw.Stop();
        var ecuConversationElapsed = sw.Elapsed;

        progress?.Invoke("Reading ECU parameters", -1, false);
        // Each of these steps depends on the previous one: LoadLogParams needs the calibration IDs,
        // and later feature checks need logParamsByEcu.
        await Task.Run(() => ReadInterfaceInfo());

        await Task.Run(() => ReadCalibrationIds());

        await Task.Run(() => LoadLogParams());

        progress?.Invoke("Configuring DrareTo.", -1, false);
        await Task.Run(() => ReadImages());

        Trace.TraceInformation("Backup Token: " + VehicleShortName);

        // Demo vehicles skip the ECU report entirely.
        if (!IsDemoVehicle)
        {
            Dictionary<string, string> ecuInfo = new Dictionary<string, string>
            {
                ["EcuId"] = VehicleName,
                ["EthernetIps"] = string.Join(";", CalibrationIds.Values.Where(a => a != null)),
                ["AutoLoggingEnabled"] = ActiveRecord.IsCompressed.ToString(),
                ["FlasherModule"] = ActiveRecord.HasPrimaryKey.ToString(),
                ["ProtocolID"] = ActiveRecord.Size.ToString(),
                ["ServerConversationMs"] = ecuConversationElapsed.TotalSeconds.ToString("F2", CultureInfo.InvariantCulture)
            };
            Diagnostics2.ReportMessage("EcuId", ecuInfo);
        }
    }

    /// <summary>
    /// For each module, takes the cached parameters for its calibration ID. Modules with
    /// AdditionalNames are then pruned over a live session, and the result is stored in
    /// logParamsByEcu.
    /// </summary>
    private void LoadLogParams()
    {
        foreach (var ecuType in Catalog.Modules)
        {
            string calibrationId;
            // A missing calibration ID is passed as null to GetCachedLogParams.
            if (!CalibrationIds.TryGetValue(ecuType, out calibrationId))
                calibrationId = null;

            var allLogParams = ecuType.GetCachedLogParams(calibrationId);

            IEnumerable<LogParam> resultingParams = allLogParams;

            if (ecuType.AdditionalNames.Length > 0)
            {
                var toExclude = ecuType.AdditionalNames;

                // The session is opened only for modules that need filtering; the nested finally
                // blocks make the erase handler and Disconnect run even if filtering throws.
                var session = CreateRequest(ecuType);
                session.Connect();
                try
                {
                    ecuType.WriteHandler?.Interpret(session);
                    try
                    {
                        foreach (var name in toExclude)
                        {
                            var excludedParams = ParamFilter.Create(name).ApplyLenient(resultingParams, session);

                            // Except is deferred and set-based, so duplicates in allLogParams
                            // collapse to one entry; the chain is only evaluated by ToArray below.
                            resultingParams = resultingParams.Except(excludedParams);
                        }
                    }
                    finally
                    {
                        ecuType.EraseHandler?.Interpret(session);
                    }
                }
                finally
                {
                    session.Disconnect();
                }

                logParamsByEcu[ecuType] = resultingParams.ToArray();
            }
            else
                logParamsByEcu[ecuType] = allLogParams;
        }
    }

    /// <summary>
    /// With no session the list is empty; an initialized session offers at most the KWP diagnostics
    /// entry. Otherwise each capability check adds its entry, followed by multi-log entries and one
    /// entry per module alias.
    /// </summary>
    public StringPair[] GetFeatureList()
    {
        if (!HasSession)
            return new StringPair[0];

        var features = new List<StringPair>();

        if (IsInitialized)
        {
            if (HasKwpDiagnostics())
            {
                features.Add(new StringPair(
                    "KWP Diagnsotics", "DIAG"
                    ));
            }

            return features.ToArray();
        }

        // Added unconditionally once a session exists and it is not initialized.
        features.Add(new StringPair(
            "KWP Diagnostics", "KWP"
            ));

        if (HasAutoLogging())
        {
            features.Add(new StringPair(
                "Auto Logging", "Auto Logging"
                ));
            features.Add(new StringPair(
                "Manual Logging", "MAN"
                ));
        }

        if (HasTriggerLogging())
        {
            features.Add(new StringPair(
                "Auto Logging (Trigger)", "AUTOLOGTRIGGER"
                ));
        }

        if (HasFreezeFrame())
        {
            features.Add(new StringPair(
                "Freeze Frame", "FF"));
        }

        if (HasKeyEvents())
        {
            features.Add(new StringPair(
            "Key Events", "KEY"));
        }

        if (HasSmartTrace())
        {
            features.Add(new StringPair(
            "Smart Trace", "SMART"));
        }

        if (HasMaximaTables())
        {
            features.Add(new StringPair(
                "Maxima Tables", "MAXIMA"));
        }

        if (HasChartPages())
        {
            features.Add(new StringPair(
                "Chart Pages", "CHARTPAGES"));
        }

        if (HasPrecondition())
        {
            features.Add(new StringPair(
                "Precondition", "PRECOND"));
        }

        if (HasCvnRequest())
        {
            features.Add(new StringPair(
                "CVN Request", "CVN"));
        }

        if (HasVinRequest())
        {
            features.Add(new StringPair(
                "VIN Request", "VIN"));
        }

        if (HasTestModes())
        {
            features.Add(new StringPair(
                "Test Modes", "TESTMODES"));
        }

        if (HasKwpDiagnostics())
        {
            features.Add(new StringPair(
                "KWP Diagnsotics", "DIAG"));
        }

        if (HasMultiLog())
        {
            // Only entries whose Matches accepts the record checksum are listed; the index i is
            // carried so the caller can refer back to that position in ActiveRecord.Entries.
            var checksum = ActiveRecord.Checksum;

            for (var i = 0; i < ActiveRecord.Entries.Length; i++)
            {
                var module = ActiveRecord.Entries[i];

                if (module.Matches(checksum))
                    features.Add(new TaggedStringPair("CDL", module.Name, module.Description, i));
            }
        }

        var ecuTypes = Catalog.Modules;

        for (var i = 0; i < ecuTypes.Length; i++)
        {
            var aliasNames = ecuTypes[i].AliasNames;

            for (var j = 0; j < aliasNames.Length; j++)
            {
                var aliasName = aliasNames[j];

                string description;
                // Several alias spellings share one description, for example "DCFUELCUT" and
                // "DCFULLFUELCUT" both give "Full Fuel Cut"; any unlisted alias gets "Unknown".
                switch (aliasName)
                {
                    case "DC":
                    case "DCCL":
                    case "DCCLOSEDLOOP": description = "Closed Loop"; break;

                    case "DCFULLFUELCUT":
                    case "DCFUELCUT": description = "Full Fuel Cut"; break;

                    case "DCLIMPHOME": description = "Limp Home"; break;

                    case "DCNOLOAD": description = "No Load"; break;

                    case "DCPERCENTCURRENT": description = "Percent Current"; break;

                    default: description = "Unknown"; break;
                }

                features.Add(new StringPair(aliasName, description));
            }
        }

        return features.ToArray();
    }

    /// <summary>
    /// Depends on logParamsByEcu through GetSelectedEcus, so it is false until LoadLogParams has
    /// filled the table.
    /// </summary>
    private bool HasAutoLogging() => GetSelectedEcus().Length > 0;

    /// <summary>
    /// IsFlagSet is false when there is no record, and &amp;&amp; short-circuits, so ActiveRecord
    /// is dereferenced only when a record exists. Two or more triggers are needed; a count of
    /// exactly 1 is not enough.
    /// </summary>
    private bool HasTriggerLogging() => IsFlagSet(SignalMask.Bit0)
        && ActiveRecord.Origin.TriggerCount > 1;

    private bool HasFreezeFrame() => IsFlagSet(SignalMask.Bit4)
        && ActiveRecord.Block.FrameCount != 0;

    private bool HasKeyEvents() => IsFlagSet(SignalMask.Bit5)
                    && ActiveRecord.Layout.EventCount != 0;

    private bool HasSmartTrace() => IsFlagSet(SignalMask.Bit1)
        && ActiveRecord.Signature.IsSupported;

    private bool HasMaximaTables() => IsFlagSet(SignalMask.Bit2)
        && ActiveRecord.Options.HasMaxima;

    /// <summary>
    /// The Any test alone already implies a non-empty array; the earlier checks guard against null.
    /// </summary>
    private bool HasChartPages() => IsFlagSet(SignalMask.Bit3)
        && ActiveRecord.Settings != null
        && ActiveRecord.Settings.Length > 0
        && ActiveRecord.Settings.Any(a => a.Kind != 0);

    /// <summary>
    /// True when at least one module supports flashing or data reading.
    /// </summary>
    private bool HasPrecondition() => Catalog.Modules.Any(a => a.SupportsFlash || a.SupportsDataRead);

    private bool HasCvnRequest() => (Catalog.Ecm != null);

    private bool HasVinRequest()
    {
        var ecm = Catalog.Ecm;
        // GetLogParams throws if the ECM has no entry in logParamsByEcu, so this needs
        // LoadLogParams to have run.
        return ecm != null && PerfRunner.HasLogParam(GetLogParams(ecm));
    }

    private bool HasTestModes() => IsFlagSet(SignalMask.Bit6) && ActiveRecord.Records != null && ActiveRecord.Records.Length > 0;

    /// <summary>
    /// Unlike the other checks, this calls ActiveRecord before IsFlagSet, so it relies on a
    /// non-null record.
    /// </summary>
    private bool HasMultiLog() => ActiveRecord.ContainsParameter(ParameterId.Param39)
        && IsFlagSet(SignalMask.Bit7)
        && ActiveRecord.Entries != null && ActiveRecord.Entries.Length > 0;

    /// <summary>
    /// Demo vehicles never offer it; otherwise a read-only catalog or any module with a protocol
    /// type is enough.
    /// </summary>
    private bool HasKwpDiagnostics() => !IsDemoVehicle
        && (Catalog.IsReadOnly || Catalog.Modules.Any(a => a.HasProtocolType));

    private bool IsFlagSet(SignalMask mask)
    {
        // The null-conditional call gives a null bool? when there is no record, which
        // GetValueOrDefault turns into false.
        return (ActiveRecord?.IsFlagSet(mask)).GetValueOrDefault(false);
    }

    /// <summary>
    /// Keeps catalog order. A module is included when its loaded parameter array is non-empty, or
    /// when it is the ECM and the record has log entries.
    /// </summary>
    public EcuDefinition[] GetSelectedEcus()
    {
        var record = ActiveRecord;
        bool hasLogEntries = record != null && record.LogEntries != null;

        var autoLoggableEcms = new List<EcuDefinition>();

        foreach (var ecuType in Catalog.Modules)
        {
            LogParam[] logParams;
            // A missing key leaves logParams null, which the test below treats as not loggable.
            logParamsByEcu.TryGetValue(ecuType, out logParams);

            if ((logParams != null && logParams.Length > 0) || (ecuType.EcuType == EcuType.Ecm && hasLogEntries))
                autoLoggableEcms.Add(ecuType);
        }

        return autoLoggableEcms.ToArray();
    }

    /// <summary>
    /// Merges the module's loaded parameters with the saved image's LogEntries. A module parameter
    /// is dropped when an extra has the same name and display unit; the extras are appended and
    /// everything is sorted by name. Example: module (Boost,psi),(RPM,rpm) with extras
    /// (Boost,psi),(Boost,bar) gives Boost, Boost, RPM.
    /// </summary>
    public LogParam[] GetLogParams(EcuDefinition ecu)
    {
        ImageDescriptor logPrefs = null;
        // Records may be null, in which case no saved entries apply and only the module parameters
        // remain.
        if (Records != null)
        {
            Records.TryGetValue(ecu, out logPrefs);
        }

        var ecuParams = logParamsByEcu[ecu];
        var logPrefsParams = logPrefs?.LogEntries;

        if (logPrefsParams == null)
            logPrefsParams = new LogParam[0];

        var extraParams = logPrefsParams;

        List<LogParam> paramsByName = new List<LogParam>();

        LogParam[] extraParamsArray = extraParams;
        var knownUoms = new HashSet<(string, string)>();

        for (int i = 0; i < extraParamsArray.Length; i++)
        {
            var param = extraParamsArray[i];

            knownUoms.Add((param.Name, param.DisplayUnitString));
        }

        for (int i = 0; i < ecuParams.Length; i++)
        {
            var unitTuple = (ecuParams[i].Name, ecuParams[i].DisplayUnitString);

            if (!knownUoms.Contains(unitTuple))
                paramsByName.Add(ecuParams[i]);
        }

        paramsByName.AddRange(extraParams);

        var resultArray = paramsByName.ToArray();

        // Array.Sort is not stable, so parameters with equal names may come out in any order.
        Array.Sort(resultArray, (a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCulture));

        return resultArray;
    }

    private LogParam[] GetDefaultLogParams(EcuDefinition ecu)
    {
        var allParams = GetLogParams(ecu);

        // Default selection is simply the merged list filtered to LogByDefault.
        var autoLogParams = allParams.Where(a => a.LogByDefault).ToArray();

        return autoLogParams;
    }

    public LogMessage[] GetLogParamSelections()
    {
        var result = new List<LogMessage>();

        // Produces one selection per auto-loggable ECU, carrying its full merged parameter list.
        var autoLoggableEcmTypes = GetSelectedEcus();
        for (var i = 0; i < autoLoggableEcmTypes.Length; i++)
        {
            var ecuType = autoLoggableEcmTypes[i];

            result.Add(new LogMessage(ecuType, GetLogParams(ecuType)));
        }

        return result.ToArray();
    }

    /// <summary>
    /// With a saved file, keeps only saved ECU types and, within them, parameters matching a saved
    /// reference. Without a file it falls back to the ECM, else the TCM, with default parameters,
    /// and throws if neither exists.
    /// </summary>
    public LogMessage[] LoadSelectionsFromPreferences()
    {
        var savedPreferences = LoadPreferences(Catalog);
        if (savedPreferences != null)
        {
            var selectedEcuTypes = savedPreferences.SelectedEcuTypes;
            var logParamsRefs = savedPreferences.LogParamsRefs;

            bool IsSavedEcu(LogMessage selection)
            {
                return selectedEcuTypes.Contains(selection.Header.EcuType);
            }

            LogMessage KeepSavedParams(LogMessage selection)
            {
                bool Filter(LogParam param) => MatchesAnyRef(selection.Header, param, logParamsRefs);

                return new LogMessage(selection.Header, selection.Parameters.Where(Filter).ToArray());
            }

            // Filtering starts from the current auto-loggable ECUs, so an ECU saved earlier but no
            // longer loggable is silently dropped.
            return GetLogParamSelections().Where(IsSavedEcu).Select(KeepSavedParams).ToArray();
        }

        var defaultEcu = Catalog.Ecm;
        if (defaultEcu == null)
            defaultEcu = Catalog.Tcm;

        if (defaultEcu == null)
            throw new Exception("No EcmInfo found for " + Catalog.ProfileTitle);

        var defaultParams = GetDefaultLogParams(defaultEcu);

        return new[]
        {
            new LogMessage(defaultEcu, defaultParams)
        };
    }

    /// <summary>
    /// Same rules as LoadSelectionsFromPreferences but returns ECUs and selections separately. The
    /// ECU sequence in the saved branch is a deferred query evaluated when the caller enumerates
    /// it.
    /// </summary>
    public void GetSelectionState(out IEnumerable<EcuDefinition> ecus, out IEnumerable<LogMessage> selections)
    {
        var preferences = LoadPreferences(Catalog);
        var allSelections = GetLogParamSelections();

        if (preferences != null)
        {
            ecus = Catalog.Modules.Where(a => preferences.SelectedEcuTypes.Contains(a.EcuType));

            selections = allSelections.Select(a => new LogMessage(a.Header,
                a.Parameters.Where(param => MatchesAnyRef(a.Header, param, preferences.LogParamsRefs)).ToArray()));
            return;
        }

        var ecmType = Catalog.Ecm;
        if (ecmType == null)
            ecmType = Catalog.Tcm;

        if (ecmType == null)
            throw new Exception("No EcmInfo found for " + Catalog.ProfileTitle);

        // In the default case only the ECM or TCM is marked selected, yet selections still cover
        // every auto-loggable ECU with its default parameters.
        ecus = new[] { ecmType };
        selections = allSelections.Select(a => new LogMessage(a.Header,
            GetDefaultLogParams(a.Header)));
    }

    /// <summary>
    /// Builds a fresh file from the given ECU types and one reference per parameter, replacing
    /// whatever was saved for this profile.
    /// </summary>
    public void SaveSelections(IEnumerable<EcuDefinition> ecus, IEnumerable<LogMessage> selections)
    {
        var preferences = new XmlLoggingPreferencesFile();

        preferences.SelectedEcuTypes = ecus.Select(a => a.EcuType).ToArray();
        preferences.LogParamsRefs = selections.SelectMany(a => a.Parameters
            .Select(param => new XmlLogParamRef(param))).ToArray();

        SavePreferences(Catalog, preferences);
    }

    /// <summary>
    /// Linear scan that stops at the first matching reference; an empty reference list yields
    /// false.
    /// </summary>
    static private bool MatchesAnyRef(EcuDefinition ecu, LogParam param, IEnumerable<XmlLogParamRef> paramRefs)
    {
        foreach (var paramRef in paramRefs)
        {
            if (paramRef.MatchesLogParam(param))
                return true;
        }

        return false;
    }

    public void DeletePreferencesFile()
    {
        // The path is null-checked and the file existence tested, so deleting with no saved file
        // does nothing.
        var configPath = GetPreferencesPath(Catalog);
        if (configPath != null)
        {
            if (File.Exists(configPath))
                File.Delete(configPath);
        }
    }

    /// <summary>
    /// Returns null when the directory or file is missing, which makes callers use the default
    /// selection.
    /// </summary>
    private XmlLoggingPreferencesFile LoadPreferences(EcuProfile profile)
    {
        if (!Directory.Exists(PreferencesDirectory))
            return null;

        var configPath = GetPreferencesPath(profile);
        if (!File.Exists(configPath))
            return null;

        return XmlLoggingPreferencesFile.Load(configPath);
    }

    private void SavePreferences(EcuProfile profile, XmlLoggingPreferencesFile preferences)
    {
        if (!Directory.Exists(PreferencesDirectory))
            Directory.CreateDirectory(PreferencesDirectory);

        var configPath = GetPreferencesPath(profile);

        preferences.Save(configPath);
    }

    static private string GetPreferencesPath(EcuProfile profile)
    {
        // File name is the profile name plus ".configxml", so ProfileName "X" maps to
        // "X.configxml".
        return Path.Combine(PreferencesDirectory, profile.ProfileName + ".configxml");
    }

    /// <summary>
    /// Accepts only ".pdm" paths, case-insensitively; a path with no extension gives an empty
    /// string and returns false. The dashboard is read scaled to the screen size. Success raises a
    /// 2000 notification, failure one flagged true with the exception message and 5000, and true is
    /// returned either way.
    /// </summary>
    public override bool CanHandle(string path)
    {
        var ext = Path.GetExtension(path).ToLower();
        switch (ext)
        {
            case ".pdm":
                break;

            default: return false;
        }

        try
        {
            DashboardFileStore.ReadZippedDashboard(path, Dispatcher.ScreenWidth, Dispatcher.ScreenHeight);

            RaiseResourceChanged(new NotificationEventArgs("Parameter Map Installed", false, 2000));
        }
        catch (Exception e)
        {
            RaiseResourceChanged(new NotificationEventArgs(e.Message, true, 5000));
        }

        return true;
    }

    /// <summary>
    /// Compares current versions with those stored by UpdateLastTestedVersions.
    /// </summary>
    public bool VersionChanged
    {
        get
        {
            // Needs a connected session because the Bluetooth version comes from the interface.
            if (!HasSession)
                throw new InvalidOperationException("App not set to Connected Mode");

            var lansavexVersion = Dispatcher.OsVersion;
            var lansavexBtVersion = InterfaceBluetoothVersion;
            // A changed OS version always counts. The interface version counts only when
            // its Bluetooth version is non-null, so a missing interface version never triggers a retest.
            if (lansavexVersion != Settings.LastTestedOsVersion
                || (lansavexBtVersion != null
                    && lansavexBtVersion != Settings.LastTestedLansavexBluetoothVersion))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Stores the current OS and interface Bluetooth versions and saves settings; a null Bluetooth
    /// version is stored as null.
    /// </summary>
    public void UpdateLastTestedVersions()
    {
        if (!HasSession)
            throw new InvalidOperationException("Can't call this function in a non-connected Vmi");

        Settings.LastTestedOsVersion = Dispatcher.OsVersion;

        Settings.LastTestedLansavexBluetoothVersion = InterfaceBluetoothVersion;

        Settings.Save();
    }

    /// <summary>
    /// Sends a keyed report built from the session settings, then records a raw event that also
    /// carries the interface description, version, Bluetooth version and serial number. It depends
    /// on telemetryPipeline created by OnReset.
    /// </summary>
    public void SendTelemetry(SessionSettings settings)
    {
        var properties = new Dictionary<string, string>
        {
            ["Number of Auto Logs"] = settings.IsEnabled.ToString(),
            ["WithFiredDtcs"] = settings.Owner,
            ["WithPendingDtcs"] = settings.Category,
            ["Tag"] = settings.Tag
        };

        Diagnostics2.ReportMessage("AutoLogsWithCodes", properties);

        var rawEvent = new RawEventBuilder
        {
            IsDrareToEvent = settings.IsEnabled,
            Vin = settings.Description,
            CalId = settings.Tag,
            RaceromVersion = settings.TimeoutMs,
            VehicleName = settings.Owner,
            EcuName = settings.Category,
            VehicleInterface = new EvbeFen.Telemetry.VehicleInterfaceInfo()
            {
                Description = InterfaceName,
                Version = InterfaceVersion,
                BluetoothVersion = InterfaceBluetoothVersion,
                SerialNumber = InterfaceSerialNumber
            }
        };

        telemetryPipeline.Record(rawEvent);
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Empties the per-ECU parameter table, so feature checks and GetLogParams see no modules
        // until LoadLogParams runs again.
        logParamsByEcu.Clear();
    }

    /// <summary>
    /// Demo profiles connect through a SerialLink built from the profile.
    /// </summary>
    protected override IEcuConnection CreateDemoConnection(EcuProfile profile)
    {
        return new SerialLink(profile);
    }
}

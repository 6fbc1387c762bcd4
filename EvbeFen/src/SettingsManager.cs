using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System;
using System.Linq;
using EvbeFen;
using EvbeFen.Logging;

internal class SettingsManager : VehicleInterfaceSessionBase<DrareTo.Settings>
{
	#region Constants

	private FileBackedQueue eventQueue;
	public const string PrivacyPolicyUrl = "https://www.vendor.example/privacy";
	public const string SupportPageUrl = "https://wiki.vendor.example/wiki/spaces/SUPPORT/pages/327722";

	public static readonly string[] OptionLabels = {
		null,
		StringTable.GetString(147059),
		StringTable.GetString(147044),
		StringTable.GetString(147093),
		StringTable.GetString(147083),
		StringTable.GetString(147130)
	};

	#endregion

	#region Singleton

	private static readonly SettingsManager instance = new SettingsManager();

	private Dictionary<EcuInfo2, LogParam[]> cachedParams = new Dictionary<EcuInfo2, LogParam[]>();

	private readonly IReadOnlyDictionary<string, System.Type> connectionTypes;
	/// <summary>
	/// Singleton
	/// </summary>
	public static SettingsManager Instance => instance;

	/// <summary>
	/// Singleton Constructor
	/// </summary>
	private SettingsManager()
	{
		this.connectionTypes = new Dictionary<string, System.Type>
		{
			{StringTable.GetString(117787), typeof(DefaultHandler)},
			{StringTable.GetString(117773), typeof(ItemEditor)},
			{StringTable.GetString(117763), typeof(PriceSession)},
			{StringTable.GetString(117813), typeof(SyncedItemHost)},
			{StringTable.GetString(117797), typeof(ValueModel)},
			{StringTable.GetString(117848), typeof(SessionHost)},
			{StringTable.GetString(117838), typeof(SampleProcessor)},
			{StringTable.GetString(117825), typeof(DeviceConfigurator)},
			{StringTable.GetString(117882), typeof(NetworkHandler)},
			{StringTable.GetString(117869), typeof(QueueHandler)},
			{StringTable.GetString(117856), typeof(ModeModel)},
			{StringTable.GetString(117901), typeof(TcmAdaptationService)},
			{StringTable.GetString(117888), typeof(TpmsController)},
			{StringTable.GetString(117938), typeof(OptionsModel)},
			{StringTable.GetString(117920), typeof(SyncHandler)},
			{StringTable.GetString(117979), typeof(AbsStateSwitch)},
			{StringTable.GetString(117954), typeof(SharedPortWriter)},
			{StringTable.GetString(118001), typeof(SharedPortSession)},
			{StringTable.GetString(117988), typeof(AccelerationTestRunner)},
			{StringTable.GetString(144144), typeof(BlockWriter)},
			{StringTable.GetString(144134), typeof(ReadinessMonitor)},
			{StringTable.GetString(144185), typeof(TraceHandler)},
			{StringTable.GetString(144166), typeof(CaptureHandler)},
			{StringTable.GetString(144211), typeof(AppState)},
			{StringTable.GetString(144200), typeof(SensorValues)},
			{StringTable.GetString(144194), typeof(PageImporter)},
			{StringTable.GetString(144235), typeof(FrameLogger)},
			{StringTable.GetString(144297), typeof(StoreAdapter)},
			// The live log's handler, registered nowhere else: under the key its screen (LogListScreen) is opened with.
			{StringTable.GetString(108148), typeof(ZReadings)},
		};

		// The ROM reader cache root is set before settings load and before handlers are
		// registered, so every later reader uses the app cache directory.
		RomPatchReader.CacheRoot = AppHost.CacheDirectory;

		Settings = DrareTo.Settings.Load();

		// A legacy demo vehicle value is rewritten before anything reads Settings.DemoVehicle.
		FixDemoValue();

		AppHost.IsEnabled = Settings.UseResourceUpdates;

		// Registration is last, so the handler types are registered only after settings and the
		// resource flag are in place.
		SessionFactory.RegisterAll(connectionTypes);
	}

	#endregion

	#region AppDirectories

	public static string ProfilesFolder => Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(118253));

	#endregion

	public ThemeKind Tuner => ParseTunerTheme();

	// The names the screens read the current session's kinds and the licence record by.
	public BaseService CurrentProcessor => CurrentSession;
	public DeviceProfile CurrentProfile => ResultState;
	// The ECUs' titles the calibration page shows in tester mode: nothing in the code reads them.
	public IReadOnlyDictionary<EcuInfo2, string> ItemTitles { get; } = new Dictionary<EcuInfo2, string>();

	public string DisplayVehicleName => ResultState?.Name ?? CurrentVehicle?.Summary;

	public string DisplayVehicleModel => ResultState?.Name ?? CurrentVehicle?.LookupKey;

	public override void RefreshResources()
	{
		base.RefreshResources();
		InitializeEventQueue();
	}

	private void InitializeEventQueue()
	{
		string queueDirectory = Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(144071));
		// CreateDirectory does nothing when the folder already exists, so calling it on every
		// refresh is harmless.
		Directory.CreateDirectory(queueDirectory);
		string queueFile = Path.Combine(queueDirectory, StringTable.GetString(143839));
		string userAgent = AppHost.AppLabel + StringTable.GetString(144125) + AppHost.RuntimeTag;
		// Each refresh builds and starts a new queue on the same file and replaces the field.
		eventQueue = new FileBackedQueue(userAgent, AppHost.AppVersion, queueFile);
		eventQueue.Start();
	}

	public StressTest CreateVehicleLink()
	{
		// The test talks to the adapter itself, under the traffic log that wraps it; the demo
		// vehicle's interface is no SecureChannel and throws InvalidCastException here.
		return new StressTest((SecureChannel)((LoggingEcuSession)VehicleInterface).Inner);
	}

	public async Task InitializeAsync(StatusHandler progress, CancellationToken cancellationToken)
	{
		EnsureReady();

		Stopwatch timer = new Stopwatch();

		progress?.Invoke(StringTable.GetString(147117), -1, true);

		timer.Start();
		// Recognition has to finish before the loads that follow, since they read CurrentVehicle
		// and ItemNames; each step is awaited in turn.
		await Task.Run(() => RecogniseVehicle(cancellationToken));
		timer.Stop();
		TimeSpan recognitionTime = timer.Elapsed;

		progress?.Invoke(StringTable.GetString(147155), -1, false);

		await Task.Run(() => LoadValue());
		await Task.Run(() => LoadItemNames());
		await Task.Run(() => LoadItemValues());
		// This must run after LoadItemNames, since each ECU's item name is passed to
		// LoadLogParams.
		await Task.Run(() => LoadEcuLogParams());

		progress?.Invoke(StringTable.GetString(147199), -1, false);

		// Item states are loaded last, so GetLogParams falls back to cached parameters alone until
		// they are present.
		await Task.Run(() => LoadItemStates());

		Trace.TraceInformation(StringTable.GetString(147175) + this.DisplayVehicleModel);

		// Demo vehicles send no recognition telemetry. A missing device profile leaves its fields
		// empty.
		if (!this.HasDemoVehicle)
		{
			var eventToLog = new Dictionary<string, string>
			{
				[StringTable.GetString(146747)] = this.DisplayVehicleName,
				[StringTable.GetString(146742)] = string.Join(
					StringTable.GetString(146735),
					this.ItemNames.Values.Where(it => it != null)
				),
				[StringTable.GetString(146733)] = this.ResultState?.Enabled.ToString(),
				[StringTable.GetString(146827)] = this.ResultState?.HasCapabilities.ToString(),
				[StringTable.GetString(146870)] = this.ResultState?.Flags.ToString(),
				[StringTable.GetString(146854)] = recognitionTime.TotalSeconds.ToString(StringTable.GetString(146908), CultureInfo.InvariantCulture)
			};

			Diagnostics2.ReportMessage(StringTable.GetString(146940), eventToLog);
		}
	}

	private void LoadEcuLogParams()
	{
		foreach (EcuInfo2 ecu in CurrentVehicle.Entries)
		{
			ItemNames.TryGetValue(ecu, out string itemName);
			LogParam[] logParams = ecu.LoadLogParams(itemName);

			if (ecu.FilterNames.Length == 0)
			{
				// With no filters configured the ECU needs no connection, and its raw parameter
				// list is cached as it stands.
				cachedParams[ecu] = logParams;
				continue;
			}

			IEnumerable<LogParam> remaining = logParams;
			ProtocolHandler2 handler = CreateRequest(ecu, ReadContext.Default);
			// Each filtered ECU opens its own connection; the nested finally blocks guarantee the
			// after-filter replay runs even if a filter throws, and the disconnect runs even if
			// the replay itself fails.
			handler.Connect();
			try
			{
				ecu.BeforeFilter?.Replay(handler);
				try
				{
					foreach (string filterName in ecu.FilterNames)
					{
						LogParamFilterBase filter = LogParamFilterBase.Create(filterName);
						IEnumerable<LogParam> excluded = filter.Apply(remaining, handler);
						// Filters run in the order listed, and each one sees only the parameters
						// the earlier filters left, so a later filter can never bring back an
						// excluded entry.
						remaining = remaining.Except(excluded);
					}
				}
				finally
				{
					ecu.AfterFilter?.Replay(handler);
				}
			}
			finally
			{
				handler.Disconnect();
			}

			// The chain of Except calls is lazy, so it is materialised here while the filter
			// results are still at hand; nothing is stored for this ECU if a filter throws.
			cachedParams[ecu] = remaining.ToArray();
		}
	}

	#region Info Rows

	public PairBase[] BuildInfoRows()
	{
		// With no interface there is nothing to describe, and an empty array is returned instead
		// of null.
		if (!HasInterface) return new PairBase[0];

		var list = new List<PairBase>();

		// A selected vehicle shows at most the supported row; the full feature list appears only
		// when no vehicle is selected.
		if (IsVehicleSelected)
		{
			if (IsVehicleSupported())
				list.Add(new PairBase(StringTable.GetString(143825), StringTable.GetString(143389)));
		}
		else
		{
			list.Add(new PairBase(StringTable.GetString(143377), StringTable.GetString(143423)));

			if (HasActiveEcus())
			{
				list.Add(new PairBase(StringTable.GetString(143418), StringTable.GetString(143418)));
				list.Add(new PairBase(StringTable.GetString(143408), StringTable.GetString(143400)));
			}

			if (HasMapSwitch())
				list.Add(new PairBase(StringTable.GetString(143451), StringTable.GetString(143441)));

			if (HasLaunchControl())
				list.Add(new PairBase(StringTable.GetString(143505), StringTable.GetString(143491)));

			if (HasTractionControl())
				list.Add(new PairBase(StringTable.GetString(143540), StringTable.GetString(143524)));

			if (HasDataLog())
				list.Add(new PairBase(StringTable.GetString(143571), StringTable.GetString(143558)));

			if (HasValetMode())
				list.Add(new PairBase(StringTable.GetString(143605), StringTable.GetString(143595)));

			if (HasCustomInputs())
				list.Add(new PairBase(StringTable.GetString(145190), StringTable.GetString(145241)));

			if (HasLiveDataEcu())
				list.Add(new PairBase(StringTable.GetString(145227), StringTable.GetString(145222)));

			if (HasEcm())
				list.Add(new PairBase(StringTable.GetString(145277), StringTable.GetString(145264)));

			if (HasAccelerationParams())
				list.Add(new PairBase(StringTable.GetString(145250), StringTable.GetString(145294)));

			if (HasMalfunctionFlagsV1())
				list.Add(new PairBase(StringTable.GetString(145337), StringTable.GetString(145318)));

			if (HasMalfunctionFlagsV2())
				list.Add(new PairBase(StringTable.GetString(145359), StringTable.GetString(145318)));

			if (IsVehicleSupported())
				list.Add(new PairBase(StringTable.GetString(143825), StringTable.GetString(143389)));

			if (HasUiExtension())
			{
				uint version = ResultState.Version;
				for (int index = 0; index < ResultState.Extras.Length; index++)
				{
					FeatureDescriptor feature = ResultState.Extras[index];
					// The index is stored with each row so that the extension can be found again
					// in ResultState.Extras.
					if (feature.MatchesMask(version))
					{
						list.Add(new LabeledPair(StringTable.GetString(145404), feature.Name, feature.Title, index));
					}
				}
			}

			foreach (EcuInfo2 ecu in CurrentVehicle.Entries)
			{
				foreach (string itemName in ecu.SupportedItems)
				{
					string label;

					if (itemName == StringTable.GetString(145398)
						|| itemName == StringTable.GetString(145391)
						|| itemName == StringTable.GetString(145378)
						|| itemName == StringTable.GetString(144800)
						|| itemName == StringTable.GetString(144847))
					{
						label = StringTable.GetString(144834);
					}
					else if (itemName == StringTable.GetString(144981) || itemName == StringTable.GetString(144779))
					{
						label = StringTable.GetString(144889);
					}
					else if (itemName == StringTable.GetString(144742))
					{
						label = StringTable.GetString(144879);
					}
					else if (itemName == StringTable.GetString(144793))
					{
						label = StringTable.GetString(144870);
					}
					else if (itemName == StringTable.GetString(144825))
					{
						label = StringTable.GetString(143524);
					}
					else
					{
						label = StringTable.GetString(144412);
					}

					list.Add(new PairBase(itemName, label));
				}
			}
		}

		return list.ToArray();
	}

	private bool HasActiveEcus()
	{
		return GetActiveEcus().Length != 0;
	}

	private bool HasMapSwitch()
	{
		if (!HasFeature(FeatureFlags.MapSwitch)) return false;
		// Map switching only makes sense with more than one page to switch between.
		return ResultState.Dimensions.PageCount > 1;
	}

	private bool HasLaunchControl()
	{
		if (!HasFeature(FeatureFlags.LaunchControl)) return false;
		return ResultState.Calibration.Setting != 0;
	}

	private bool HasTractionControl()
	{
		if (!HasFeature(FeatureFlags.TractionControl)) return false;
		return ResultState.Thresholds.Level != 0;
	}

	private bool HasDataLog()
	{
		if (!HasFeature(FeatureFlags.DataLog)) return false;
		return ResultState.Limits.IsActive;
	}

	private bool HasValetMode()
	{
		if (!HasFeature(FeatureFlags.ValetMode)) return false;
		return ResultState.FlagPair.IsSet;
	}

	private bool HasCustomInputs()
	{
		if (!HasFeature(FeatureFlags.CustomInputs)) return false;
		if (ResultState.Channels == null) return false;

		foreach (ChannelSettings channel in ResultState.Channels)
		{
			// One channel with a non-default owner is enough to show the custom inputs row.
			if (channel.Owner != default)
				return true;
		}

		return false;
	}

	private bool HasLiveDataEcu()
	{
		foreach (EcuInfo2 ecu in CurrentVehicle.Entries)
		{
			if (ecu.SupportsRead || ecu.SupportsWrite)
				return true;
		}

		return false;
	}

	private bool HasEcm()
	{
		return CurrentVehicle.EcmEntry != null;
	}

	private bool HasAccelerationParams()
	{
		EcuInfo2 ecm = CurrentVehicle.EcmEntry;
		if (ecm == null) return false;

		LogParam[] logParams = GetLogParams(ecm);
		// The ECM's log parameters are built here, so this also needs the parameter cache to be
		// populated.
		return AccelerationTestRunner.ContainsLogParam(logParams);
	}

	private bool HasMalfunctionFlagsV1()
	{
		if (!HasFeature(FeatureFlags.MalfunctionFlagsV1)) return false;
		return ResultState.Blocks != null && ResultState.Blocks.Length != 0;
	}

	private bool HasMalfunctionFlagsV2()
	{
		if (!HasFeature(FeatureFlags.MalfunctionFlagsV2)) return false;
		return ResultState.Entries != null && ResultState.Entries.Length != 0;
	}

	private bool HasUiExtension()
	{
		// The UI extension row needs both the permission and the capability flag, as well as at
		// least one extra.
		if (ResultState == null || !ResultState.HasPermission(ResponseCode.UiExt)) return false;
		if (!HasFeature(FeatureFlags.UiExt)) return false;
		return ResultState.Extras != null && ResultState.Extras.Length != 0;
	}

	private bool IsVehicleSupported()
	{
		if (HasDemoVehicle) return false;
		if (CurrentVehicle.IsSupported) return true;
		// A vehicle that is not supported as a whole still counts when any one of its ECUs is
		// enabled.
		return CurrentVehicle.Entries.Any(ecu => ecu.IsEnabled);
	}

	private bool HasFeature(FeatureFlags feature)
	{
		DeviceProfile profile = ResultState;
		// A missing device profile means no feature is reported.
		if (profile == null) return false;
		return profile.HasCapability(feature);
	}

	#endregion

	#region Logger

	public EcuInfo2[] GetActiveEcus()
	{
		if (CurrentVehicle == null)
			throw new InvalidOperationException(StringTable.GetString(146120));

		DeviceProfile profile = ResultState;
		bool hasProfileLogs = profile != null && profile.Logs != null;

		var activeEcus = new List<EcuInfo2>();

		foreach (EcuInfo2 ecu in CurrentVehicle.Entries)
		{
			cachedParams.TryGetValue(ecu, out LogParam[] logParams);
			// TryGetValue leaves logParams null for an ECU missing from the cache, as before
			// LoadEcuLogParams has run since the last session start; it counts as having none.
			bool hasLogParams = logParams != null && logParams.Length != 0;
			// The ECM counts as active even with no cached parameters when the device profile
			// carries its own logs, because GetLogParams later merges those logs in.
			bool isEcmWithLogs = ecu.TargetEcuType == EcuType.Ecm & hasProfileLogs;

			if (hasLogParams | isEcmWithLogs)
				activeEcus.Add(ecu);
		}

		return activeEcus.ToArray();
	}

	public LogParam[] GetLogParams(EcuInfo2 ecu)
	{
		var result = new List<LogParam>();

		DeviceProfile state = null;
		if (ItemStates != null)
			ItemStates.TryGetValue(ecu, out state);

		// The indexer throws KeyNotFoundException when this ECU has not been cached yet.
		LogParam[] ecuParams = cachedParams[ecu];
		LogParam[] extraParams = state?.Logs ?? new LogParam[0];

		// Parameters are compared by name plus display unit: an extra log with the same pair
		// replaces the cached one, while the same name with a different unit keeps both entries.
		var excludedParams = new HashSet<(string, string)>();
		foreach (LogParam param in extraParams)
		{
			excludedParams.Add((param.Name, param.DisplayUnitString));
		}

		result.AddRange(ecuParams.Where(param => !excludedParams.Contains((param.Name, param.DisplayUnitString))));
		result.AddRange(extraParams);

		LogParam[] sorted = result.ToArray();
		// Sorting by name gives the caller a stable order no matter which source each parameter
		// came from.
		Array.Sort(sorted, (x, y) => string.Compare(x.Name, y.Name, StringComparison.InvariantCulture));
		return sorted;
	}

	private LogParam[] GetDefaultLogParams(EcuInfo2 ecu)
	{
		return GetLogParams(ecu).Where(param => param.LogByDefault).ToArray();
	}

	public ParamBlock[] GetEcuLogSelections()
	{
		if (CurrentVehicle == null)
			throw new InvalidOperationException(StringTable.GetString(145911));

		var list = new List<ParamBlock>();

		foreach (EcuInfo2 ecu in GetActiveEcus())
		{
			LogParam[] logParams = GetLogParams(ecu);
			list.Add(new ParamBlock(ecu, logParams));
		}

		return list.ToArray();
	}

	/// <summary>
	/// Selections are chosen in priority order: an existing log profile file first, then the saved
	/// per-vehicle preferences, then the default parameters of the ECM, or of the TCM when there is
	/// no ECM.
	/// </summary>
	public ParamBlock[] GetLogSelections()
	{
		if (CurrentVehicle == null)
			throw new InvalidOperationException(StringTable.GetString(145437));

		LogProfile profile = LoadLogProfile();

		if (profile != null)
		{
			return GetEcuLogSelections()
				.Select(block => new ParamBlock(
					block.Header,
					block.Parameters.Where(param => MatchesProfile(param, profile)).ToArray()))
				.Where(block => block.Parameters.Length != 0)
				.ToArray();
		}

		LoggingPreferences preferences = LoadPreferences(CurrentVehicle);

		if (preferences != null)
		{
			EcuType[] selectedTypes = preferences.SelectedEcuTypes;
			ParamReference[] paramRefs = preferences.LogParamsRefs;

			return GetEcuLogSelections()
				.Where(block => selectedTypes.Contains(block.Header.TargetEcuType))
				.Select(block => new ParamBlock(
					block.Header,
					block.Parameters.Where(param => MatchesAnyRef(param, paramRefs)).ToArray()))
				.ToArray();
		}

		EcuInfo2 ecu = CurrentVehicle.EcmEntry ?? CurrentVehicle.TcmEntry;

		if (ecu == null)
			throw new Exception(StringTable.GetString(145417) + CurrentVehicle.Summary);

		LogParam[] defaultParams = GetDefaultLogParams(ecu);
		return new[] { new ParamBlock(ecu, defaultParams) };
	}

	public void GetSelectionSources(out IEnumerable<EcuInfo2> ecus, out IEnumerable<ParamBlock> selections)
	{
		if (CurrentVehicle == null)
			throw new InvalidOperationException(StringTable.GetString(145592));

		ParamBlock[] blocks = GetEcuLogSelections();
		LoggingPreferences preferences = LoadPreferences(CurrentVehicle);

		if (preferences != null)
		{
			// These queries run lazily, so they read the preferences object captured when this
			// method ran and do not reread the file.
			ecus = CurrentVehicle.Entries.Where(ecu => preferences.SelectedEcuTypes.Contains(ecu.TargetEcuType));
			selections = blocks.Select(block => new ParamBlock(
				block.Header,
				block.Parameters.Where(param => MatchesAnyRef(param, preferences.LogParamsRefs)).ToArray()));
			return;
		}

		EcuInfo2 fallbackEcu = CurrentVehicle.EcmEntry ?? CurrentVehicle.TcmEntry;

		if (fallbackEcu == null)
			throw new Exception(StringTable.GetString(147293) + CurrentVehicle.Summary);

		ecus = new[] { fallbackEcu };
		// Defaults are built for every active block, even though only the fallback ECU is returned
		// as selected.
		selections = blocks.Select(block => new ParamBlock(block.Header, GetDefaultLogParams(block.Header)));
	}

	public void ApplySelections(IEnumerable<EcuInfo2> ecus, IEnumerable<ParamBlock> selections)
	{
		if (CurrentVehicle == null)
			throw new InvalidOperationException(StringTable.GetString(147265));

		var preferences = new LoggingPreferences();
		preferences.SelectedEcuTypes = ecus.Select(ecu => ecu.TargetEcuType).ToArray();
		preferences.LogParamsRefs = selections
			.SelectMany(block => block.Parameters.Select(param => new ParamReference(param)))
			.ToArray();

		SavePreferences(CurrentVehicle, preferences);
	}

	private static bool MatchesAnyRef(LogParam param, IEnumerable<ParamReference> paramRefs)
	{
		foreach (ParamReference paramRef in paramRefs)
		{
			if (paramRef.MatchesLogParam(param))
				return true;
		}

		return false;
	}

	private static bool MatchesProfile(LogParam param, LogProfile profile)
	{
		foreach (ParamRef paramRef in profile.ParamRefs)
		{
			if (paramRef.Matches(param))
				return true;
		}

		return false;
	}

	#endregion

	#region User Settings

	public void DeleteProfile()
	{
		if (CurrentVehicle == null)
			throw new InvalidOperationException(StringTable.GetString(147309));

		string path = GetPreferencesPath(CurrentVehicle);

		if (File.Exists(path))
			File.Delete(path);
	}

	public string GetProfilePath()
	{
		if (Settings.LogProfilePath == null)
			return null;

		string path = Path.Combine(LogFiles.LogProfileDirectory, Settings.LogProfilePath);

		if (File.Exists(path))
			return path;

		return null;
	}

	public void SetProfilePath(string path)
	{
		if (path != null)
		{
			string profileDirectory = LogFiles.LogProfileDirectory;

			// Only paths inside the log profile directory are accepted, and they are stored
			// relative to it; GetProfilePath rebuilds the full path and returns null once the file
			// is gone.
			if (!path.StartsWith(profileDirectory, StringComparison.InvariantCultureIgnoreCase))
				throw new ArgumentException(StringTable.GetString(147353), StringTable.GetString(147390));

			Settings.LogProfilePath = Path.GetRelativePath(profileDirectory, path);
		}
		else
		{
			Settings.LogProfilePath = null;
		}

		Settings.Save();
	}

	/// <summary>
	/// A null result means no preferences have been saved for this vehicle, which sends
	/// GetLogSelections to its fallback.
	/// </summary>
	private LoggingPreferences LoadPreferences(EcuProvider provider)
	{
		if (!Directory.Exists(ProfilesFolder))
			return null;

		string path = GetPreferencesPath(provider);

		if (!File.Exists(path))
			return null;

		return LoggingPreferences.LoadFromFile(path);
	}

	private void SavePreferences(EcuProvider provider, LoggingPreferences preferences)
	{
		if (!Directory.Exists(ProfilesFolder))
			Directory.CreateDirectory(ProfilesFolder);

		string path = GetPreferencesPath(provider);
		preferences.SaveToFile(path);
	}

	private static string GetPreferencesPath(EcuProvider provider)
	{
		// There is one preferences file per vehicle, keyed by display name, so two vehicles with
		// the same display name share a file.
		return Path.Combine(ProfilesFolder, provider.DisplayName + StringTable.GetString(147381));
	}

	private LogProfile LoadLogProfile()
	{
		string path = GetProfilePath();

		if (path == null)
			return null;

		// A profile that cannot be read is logged and treated as absent, so selection falls back
		// to preferences instead of failing.
		try
		{
			return LogProfile.Load(path);
		}
		catch (Exception ex)
		{
			Trace.TraceError(StringTable.GetString(147376) + ex.Message);
			return null;
		}
	}

	#endregion

	/// <summary>
	/// Handling only succeeds once the import itself works; any failure, including a null path, is
	/// reported through a status message and the method returns false.
	/// </summary>
	public override bool CanHandle(string path)
	{
		try
		{
			string extension = Path.GetExtension(path).ToLower();

			if (extension != StringTable.GetString(147412))
				return false;

			(int width, int height) = AppHost.GetScreenSizeDp();
			// The import is sized to the screen in dp, so the width and height must be read on
			// this device.
			BlockWriter.ReadVehicleFromZipFile(path, width, height);
		}
		catch (Exception ex)
		{
			RaiseStatusChanged(new TimeoutEventArgs(ex.Message, true, 5000));
			return false;
		}

		RaiseStatusChanged(new TimeoutEventArgs(StringTable.GetString(147407), false, 2000));
		return true;
	}

	public bool NeedsCompatibilityCheck
	{
		get
		{
			if (!HasInterface)
				throw new InvalidOperationException(StringTable.GetString(147443));

			string currentOsVersion = AppHost.OsVersion;
			string currentLansavexBluetoothVersion = CalibrationId;

			// A check is needed whenever the OS version changed since MarkOsVersionTested, or the
			// calibration id changed; a null calibration id alone never triggers one.
			if (currentOsVersion != Settings.LastTestedOsVersion)
				return true;

			if (currentLansavexBluetoothVersion is {} a && a != Settings.LastTestedLansavexBluetoothVersion)
				return true;

			return false;
		}
	}

	public void MarkOsVersionTested()
	{
		if (!HasInterface) throw new InvalidOperationException(StringTable.GetString(146973));

		Settings.LastTestedOsVersion = AppHost.OsVersion;
		Settings.LastTestedLansavexBluetoothVersion = CalibrationId;

		Settings.Save();
	}

	public void SendDiagnosticReport(DiagnosticInfo report)
	{
		var props = new Dictionary<string, string>();

		props.Add(StringTable.GetString(146994), report.IsEnabled.ToString());
		props.Add(StringTable.GetString(147037), report.Host);
		props.Add(StringTable.GetString(146981), report.UserName);
		props.Add(StringTable.GetString(147000), report.Password);

		Diagnostics2.ReportMessage(StringTable.GetString(146951), props);

		var vehicleEvent = new VehicleEventFactory
		{
			IsFailure = report.IsEnabled,
			Vin = report.Author,
			CalId = report.Password,
			RaceromVersion = report.TimeoutSeconds,
			VehicleName = report.Host,
			EcuName = report.UserName,
			DongleId = report.Title,
			FileName = report.Comment,
			VehicleInterface = new VehicleInterfaceInfo
			{
				Description = ProductName,
				Version = VehicleVin,
				BluetoothVersion = CalibrationId,
				SerialNumber = HardwareId
			}
		};

		// Throws NullReferenceException if RefreshResources has not run yet, since the queue is
		// created there.
		eventQueue.Enqueue(vehicleEvent);
	}

	public void UpdateTunerInfo(EvbeFen.WebApi.EvbeFenCloud.Tuner tuner)
	{
		if (tuner != null)
		{
			Settings.Tuner.Id = tuner.Id;
			Settings.Tuner.Name = tuner.Company;
			Settings.Tuner.Email = tuner.Email;
			Settings.Tuner.Phone = tuner.PhoneNumber;
			Settings.Tuner.Website = tuner.Website;
			Settings.Tuner.SellsCustomTunes = tuner.CustomTunes;
			Settings.Tuner.SellsOtsTunes = tuner.OtsTunes;
		}
		else
		{
			// A null tuner clears the stored tuner details, and the cleared state is saved as
			// well.
			Settings.Tuner.Clear();
		}

		Settings.Save();
	}

	protected override void OnSessionStarted()
	{
		base.OnSessionStarted();
		// Cached parameters belong to the previous vehicle's ECUs, so they are cleared when a
		// session starts; InitializeAsync must run again before the logger methods use them.
		this.cachedParams.Clear();
	}

	protected override IEcuSession CreateInterface(EcuProvider provider)
	{
		return new ProtocolChannel(provider);
	}

	private ThemeKind ParseTunerTheme()
	{
		return ModelParser.ParseModel(Settings.Tuner.Name);
	}

	#region Settings Handlers

	private void FixDemoValue()
	{
		if (Settings.DemoVehicle == StringTable.GetString(147025))
		{
			Settings.DemoVehicle = StringTable.GetString(147012);
		}
	}

	#endregion
}

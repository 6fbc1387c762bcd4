/// <summary>
/// Names each program feature as a string constant whose value spells its identifier. Nine of these
/// strings (MapSwitch, DataLog, ValetMode, CustomInputs, LaunchControl, TractionControl,
/// MalfunctionFlagsV1, MalfunctionFlagsV2, UiExt) match member names of FeatureFlags, so Enum.Parse
/// turns them into that enum's bits. The rest, such as BoostControl or Dtcs, have no member there
/// and fail to parse.
/// </summary>
internal static class FeatureNames {
	public const string VehicleInfo = "VehicleInfo";
	public const string DataLog = "DataLog";
	public const string MapSwitch = "MapSwitch";
	public const string LaunchControl = "LaunchControl";
	public const string TractionControl = "TractionControl";
	public const string BoostControl = "BoostControl";
	public const string ValetMode = "ValetMode";
	public const string CustomInputs = "CustomInputs";
	public const string Dtcs = "Dtcs";
	public const string PerformanceAnalyzer = "PerformanceAnalyzer";
	public const string Dashboard = "Dashboard";
	public const string Programmer = "Programmer";
	public const string ObdReadiness = "ObdReadiness";
	public const string MalfunctionFlagsV1 = "MalfunctionFlagsV1";
	public const string MalfunctionFlagsV2 = "MalfunctionFlagsV2";
	public const string UiExt = "UiExt";
	public const string DrabetixEcmKwp = "DrabetixEcmKwp";
	public const string DrabetixEcmUds = "DrabetixEcmUds";
	public const string Drabetix370zFuelPump = "Drabetix370zFuelPump";
	public const string DrabetixGtrTcm = "DrabetixGtrTcm";
	public const string DrabetixGtrTpms = "DrabetixGtrTpms";
	public const string DrabetixGtrFuelPump = "DrabetixGtrFuelPump";
	public const string SubaruBrzTractionControl = "SubaruBrzTractionControl";
	public const string SubaruClassicEcm = "SubaruClassicEcm";
	public const string SubaruDitEcm = "SubaruDitEcm";
	public const string BmwEcm = "BmwEcm";
	public const string VehicleRecognitionDiag = "VehicleRecognitionDiag";
	public const string CanSniffer = "CanSniffer";
	public const string LansavexEmcTesting = "LansavexEmcTesting";
}

/// <summary>
/// Holds string constants that name application modules. Each value is its constant's name without
/// the Module suffix, for example DashboardModule is "Dashboard". Because they are const, every use
/// compiles in the literal text, so renaming a value changes every place that matches on it.
/// </summary>
internal static class ModuleNames
{
    public const string VehicleInfoModule = "VehicleInfo";
    public const string DataLogModule = "DataLog";
    public const string MapSwitchModule = "MapSwitch";
    public const string LaunchControlModule = "LaunchControl";
    public const string TractionControlModule = "TractionControl";
    public const string BoostControlModule = "BoostControl";
    public const string ValetModeModule = "ValetMode";
    public const string CustomInputsModule = "CustomInputs";
    public const string DtcsModule = "Dtcs";
    public const string PerformanceAnalyzerModule = "PerformanceAnalyzer";
    public const string DashboardModule = "Dashboard";
    public const string ProgrammerModule = "Programmer";
    public const string ObdReadinessModule = "ObdReadiness";
    public const string MalfunctionFlagsModule = "MalfunctionFlags";
    public const string UiExtModule = "UiExt";
    public const string DrabetixEcmModule = "DrabetixEcm";
    public const string Drabetix370zFuelPumpModule = "Drabetix370zFuelPump";
    public const string DrabetixGtrTcmModule = "DrabetixGtrTcm";
    public const string DrabetixGtrTpmsModule = "DrabetixGtrTpms";
    public const string DrabetixGtrFuelPumpModule = "DrabetixGtrFuelPump";
    public const string SubaruBrzTractionControlModule = "SubaruBrzTractionControl";
    public const string SubaruClassicEcmModule = "SubaruClassicEcm";
    public const string SubaruDitEcmModule = "SubaruDitEcm";
    public const string CanSnifferModule = "CanSniffer";
}

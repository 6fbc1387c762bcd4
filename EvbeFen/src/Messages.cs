/// <summary>
/// The texts of the OBD2 health check screens.
/// </summary>
internal static class Messages
{
    public const string HealthCheckScreenTitle = "OBD2 Health Check";
    public const string HealthCheckScreenMiL = "MIL Scanner";
    public const string DTCListTile = "DTC Scanner";
    public const string TitleMILScanner = "MIL Scanner";
    public const string TitleDTCScanner = "DTC Scanner";
    public const string ScanningForFaults = "Scanning for faults, this takes about {0} seconds...";
}

/// <summary>
/// What a test run reports for telemetry: whether it was a DrareTo run, the vehicle and ECU names,
/// the calibration tag, the VIN and the ROM version.
/// </summary>
internal class SessionSettings
{
    public bool IsEnabled { get; set; }
    public string Owner { get; set; }
    public string Category { get; set; }
    public string Tag { get; set; }
    public string Description { get; set; }
    public int? TimeoutMs { get; set; }
}

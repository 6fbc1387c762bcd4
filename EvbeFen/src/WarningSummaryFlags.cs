/// <summary>
/// The transmission controller's stored warnings, one flag each, as the warning history lists them.
/// </summary>
internal class WarningSummaryFlags
{
    public bool Flag1 { get; set; }
    public bool Flag2 { get; set; }
    public bool Flag3 { get; set; }
    public bool Flag4 { get; set; }
    public bool Flag5 { get; set; }
    public bool Flag6 { get; set; }
    public bool Flag7 { get; set; }
    public bool Flag8 { get; set; }
    public bool Flag9 { get; set; }
    public bool Flag10 { get; set; }
    public bool Flag11 { get; set; }
    public bool Flag12 { get; set; }
    public bool Flag13 { get; set; }
}

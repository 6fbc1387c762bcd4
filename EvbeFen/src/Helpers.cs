/// <summary>
/// Texts of the ROM dump screen; DeviceType and InterfaceVersion are also the keys of the
/// interface strings in the dump archive.
/// </summary>
internal static class Helpers
{
    public const string LogLoadingFailed = "Log loading failed";
    public const string OBDInterface = "OBD Interface";
    public const string DeviceType = "Device Type";
    public const string InterfaceVersion = "Interface Version";
    public const string FileSize = "File Size";
    public const string SendRomDumpLog = "Send ROM dump log";
    public const string OK = "OK";
    public const string Cancel = "Cancel";
}

/// <summary>
/// Kinds of file the app saves, each in its own folder.
/// </summary>
public enum FileKind
{
    Log,
    Perf,
    Dtcs,
    Rom,
    RomDump,
    Delete2,
    LogProfile
}

using System;

/// <summary>
/// Reads a control unit's licence record and feature tables through its protocol handler; what it
/// reads is kept under CacheRoot. Only what the vehicle session calls is here: the commands and layout
/// of the record are not in the code, so reading it is not supported.
/// </summary>
internal class RomPatchReader
{
    public static string CacheRoot { get; set; }

    readonly EcuInfo2 ecu;
    readonly ProtocolHandler2 handler;

    public RomPatchReader(EcuInfo2 ecu, ProtocolHandler2 handler)
    {
        this.ecu = ecu;
        this.handler = handler;
    }

    public DeviceProfile ReadProfile() => throw Unsupported("licence record");

    public string ReadMapName() => throw Unsupported("map name");

    NotSupportedException Unsupported(string what)
    {
        return new NotSupportedException("The " + what + " of " + ecu.Name + " cannot be read: its commands are not known");
    }
}

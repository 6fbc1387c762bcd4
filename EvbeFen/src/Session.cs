using System.Collections.Generic;

/// <summary>
/// What a log source works on for one module: the module's definition (Frame), its request/reply
/// session (Buffer), the dynamic identifiers already taken on it (Bytes, Words) and whether its
/// keys are loaded (IsEnabled). The twin of Message.
/// </summary>
internal class Session
{
    public EcuDefinition Frame { get; }
    public ProtocolSession Buffer { get; }
    public HashSet<byte> Bytes { get; } = new HashSet<byte>();
    public HashSet<ushort> Words { get; } = new HashSet<ushort>();
    public bool IsEnabled { get; set; }

    public Session(EcuDefinition frame, ProtocolSession buffer)
    {
        Frame = frame;
        Buffer = buffer;
    }
}

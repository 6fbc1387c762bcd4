using System.Collections.Generic;

/// <summary>
/// What a log reader works on for one module: the module's definition (Header), its request/reply
/// handler (Stream) and the dynamic identifiers already taken on it, byte-sized (Bytes) and
/// 16-bit (Words), so readers sharing the module pick free ones, and whether its definitions were
/// cleared (IsEnabled). The twin of Session.
/// </summary>
internal class Message
{
    public EcuInfo2 Header { get; }
    public ProtocolHandler2 Stream { get; }
    public HashSet<byte> Bytes { get; } = new HashSet<byte>();
    public HashSet<ushort> Words { get; } = new HashSet<ushort>();
    public bool IsEnabled { get; set; }

    public Message(EcuInfo2 header, ProtocolHandler2 stream)
    {
        Header = header;
        Stream = stream;
    }
}

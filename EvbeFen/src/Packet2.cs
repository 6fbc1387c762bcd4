using System;

/// <summary>
/// Data packet holder; nothing here checks Payload against Type.
/// </summary>
internal class Packet2
{
    public byte Type { get; set; }
    public byte[] Payload { get; set; }
    public ToggleState Header { get; set; }
}

/// <summary>
/// A frame of the adapter's K-line channel: the header values of its AccessOptions and the data. The other
/// generation's link code calls IsFinal IsCompressed.
/// </summary>
struct Packet
{
    public TransferMode Kind { get; set; }
    public byte Flags { get; set; }
    public byte Version { get; set; }
    public bool IsFinal { get; set; }
    public bool IsCompressed { get => IsFinal; set => IsFinal = value; }
    public byte[] Payload { get; set; }

    public Packet(AccessOptions header, byte[] payload)
    {
        Kind = header.Kind;
        Flags = header.Flags;
        Version = header.Version;
        IsFinal = header.IsFinal;
        Payload = payload;
    }
}

/// <summary>
/// K-line addressing of a module: the link kind, the tester (Flags) and module (Version) addresses
/// and whether the link starts with a fast init (IsFinal). Profiles of the other generation set the
/// same slots as Channel, SourceAddress, TargetAddress and UseFastInit; the link code as Kind,
/// Flags, Version and IsCompressed. Routing compares instances by value.
/// </summary>
internal class AccessOptions
{
    public TransferMode Kind { get; set; }
    public byte Flags { get; set; }
    public byte Version { get; set; }
    public bool IsFinal { get; set; }

    public ChannelKind Channel { get => (ChannelKind)Kind; set => Kind = (TransferMode)value; }
    public byte SourceAddress { get => Flags; set => Flags = value; }
    public byte TargetAddress { get => Version; set => Version = value; }
    public bool UseFastInit { get => IsFinal; set => IsFinal = value; }
    public bool IsCompressed { get => IsFinal; set => IsFinal = value; }

    public override bool Equals(object obj)
    {
        return obj is AccessOptions other && Kind == other.Kind && Flags == other.Flags && Version == other.Version && IsFinal == other.IsFinal;
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(Kind, Flags, Version, IsFinal);
    }
}

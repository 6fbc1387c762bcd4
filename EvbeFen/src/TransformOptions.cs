/// <summary>
/// What a logging session applies before its reads (Transform), the byte order of the replies
/// and whether the module keeps its log keys in one slot.
/// </summary>
internal class TransformOptions
{
    public ByteTransform Transform { get; set; }
    public EvbeFen.Endian ByteOrder { get; set; }
    public bool Enabled { get; set; }

    public bool UsesSingleSlot => Enabled;
    public EvbeFen.Endian Endianness => ByteOrder;
}

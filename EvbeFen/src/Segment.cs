/// <summary>
/// Mutable value type holding an id, an offset, a completion flag and a byte payload.
/// </summary>
internal struct Segment
{
    public uint SegmentId { get; set; }

    public bool IsComplete { get; set; }

    public uint Offset { get; set; }

    public byte[] Payload { get; set; }
}

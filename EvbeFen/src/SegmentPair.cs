/// <summary>
/// A frame a simulated module sent on the K-line link, with the addressing of that module.
/// </summary>
internal class SegmentPair
{
    public AccessOptions First { get; set; }
    public Packet Second { get; set; }
}

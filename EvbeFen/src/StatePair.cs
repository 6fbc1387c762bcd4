/// <summary>
/// A frame a simulated module sent on the K-line link, with the addressing of that module.
/// </summary>
internal class StatePair
{
    public AccessOptions Left { get; set; }
    public Packet Right { get; set; }
}

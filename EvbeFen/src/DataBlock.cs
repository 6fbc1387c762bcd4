/// <summary>
/// A launch control table read from the module: the trigger point (Rank) with its bounds (Group
/// to Kind), the max inputs with their bounds, and the active stage (Index, a bit of Code; -1 is
/// every stage).
/// </summary>
internal class DataBlock
{
    public int Rank { get; set; }
    public int Group { get; set; }
    public int Kind { get; set; }
    public uint Code { get; set; }
    public int Index { get; set; } = -1;
    public decimal[] Values { get; set; }
    public decimal[] Minimums { get; set; }
    public decimal[] Maximums { get; set; }
}

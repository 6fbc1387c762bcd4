global using TaggedStringPair = LabeledPair;
/// <summary>
/// Adds a label and a count to an immutable pair.
/// </summary>
internal class LabeledPair : PairBase
{
    private readonly string _label;
    private readonly int _count;

    public string Label => _label;

    public int Count => _count;

    public int Rank => Count;

    public LabeledPair(string key, string value, string label, int count) : base(key, value)
    {
        _label = label;
        _count = count;
    }
}

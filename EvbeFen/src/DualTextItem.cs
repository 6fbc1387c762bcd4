/// <summary>
/// A numbered item, gated by mask like its base, holding two strings set once in the constructor.
/// </summary>
class DualTextItem : NumberedItem
{
    private readonly string _first;

    private readonly string _second;

    public string First => _first;

    public string Second => _second;

    public DualTextItem(uint mask, int number, string first, string second) : base(mask, number)
    {
        _first = first;
        _second = second;
    }
}

/// <summary>
/// A numbered item describing an integer range by caption, start, end and step; the constructor
/// stores the values as given, without checking their order or step.
/// </summary>
class IntRangeItem : NumberedItem
{
    private readonly string _caption;

    private readonly int _start;

    private readonly int _end;

    private readonly int _step;

    public string Caption => _caption;

    public int Start => _start;

    public int End => _end;

    public int Step => _step;

    public IntRangeItem(uint mask, int number, string caption, int start, int end, int step) : base(mask, number)
    {
        _caption = caption;
        _start = start;
        _end = end;
        _step = step;
    }
}

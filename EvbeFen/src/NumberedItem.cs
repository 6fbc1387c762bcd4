/// <summary>
/// Adds a fixed integer number to the mask-gated item base.
/// </summary>
abstract class NumberedItem : MaskedItem
{
    private readonly int _number;

    public int Number => _number;

    protected NumberedItem(uint mask, int number) : base(mask)
    {
        _number = number;
    }
}

/// <summary>
/// Base for mask-gated items: mask 0 permits every value; otherwise Permits needs one shared set
/// bit, so mask 0x6 permits 0x2 but not 0x1.
/// </summary>
abstract class MaskedItem
{
    private readonly uint _mask;

    public uint Mask => _mask;

    protected MaskedItem(uint mask)
    {
        _mask = mask;
    }

    public bool Permits(uint value)
    {
        if (Mask == 0 ? true : false)
        {
            return true;
        }
        else
        {
            return (Mask & value) != 0;
        }
    }
}

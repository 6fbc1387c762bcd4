/// <summary>
/// A mask-gated item with a string tag but no number.
/// </summary>
class NamedMaskedItem : MaskedItem
{
    private readonly string _tag;

    public string Tag => _tag;

    public NamedMaskedItem(uint mask, string tag) : base(mask)
    {
        _tag = tag;
    }
}

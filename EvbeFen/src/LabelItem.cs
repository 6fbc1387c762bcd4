/// <summary>
/// A numbered, mask-gated item holding one fixed string value.
/// </summary>
class LabelItem : NumberedItem
{
    private readonly string _value;

    public string Value => _value;

    public LabelItem(uint mask, int number, string value) : base(mask, number)
    {
        _value = value;
    }
}

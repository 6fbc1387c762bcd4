/// <summary>
/// A numbered, mask-gated item holding one fixed text string.
/// </summary>
class TextItem : NumberedItem
{
    private readonly string _text;

    public string Text => _text;

    public TextItem(uint mask, int number, string text) : base(mask, number)
    {
        _text = text;
    }
}

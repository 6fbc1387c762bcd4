global using StringPair = PairBase;
/// <summary>
/// Immutable key/value pair; both parts are fixed at construction.
/// </summary>
internal class PairBase
{
    private readonly string _key;
    private readonly string _value;

    public string Key => _key;

    public string Value => _value;

    // The names the generation-B callers use.
    public string First => Key;

    public string Second => Value;

    public PairBase(string key, string value)
    {
        _key = key;
        _value = value;
    }
}

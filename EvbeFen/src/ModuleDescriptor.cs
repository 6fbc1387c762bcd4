/// <summary>
/// Groups a name, description and item array under a mask; Matches uses the same rule as
/// MaskedItem.Permits (a zero mask matches all, else one shared bit suffices), and the array is
/// returned as passed.
/// </summary>
class ModuleDescriptor
{
    private readonly string _name;

    private readonly string _description;

    private readonly MaskedItem[] _items;

    private readonly uint _mask;

    public string Name => _name;

    public string Description => _description;

    public MaskedItem[] Items => _items;

    public uint Mask => _mask;

    public ModuleDescriptor(string name, string description, MaskedItem[] items, uint mask)
    {
        _name = name;
        _description = description;
        _items = items;
        _mask = mask;
    }

    public bool Matches(uint value)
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

/// <summary>
/// Named, titled group of FlaggedItem entries with a uint mask; MatchesMask tests a flag value
/// against that mask, using the same zero-means-any rule that FlaggedItem.MatchesFlags applies to
/// single items.
/// </summary>
internal class FeatureDescriptor
{
    private readonly string name;
    private readonly string title;
    private readonly FlaggedItem[] items;
    private readonly uint mask;

    public string Name
    {
        get { return name; }
    }

    public string Title
    {
        get { return title; }
    }

    public FlaggedItem[] Items
    {
        get { return items; }
    }

    public uint Mask
    {
        get { return mask; }
    }

    public FeatureDescriptor(string name, string title, FlaggedItem[] items, uint mask)
    {
        this.name = name;
        this.title = title;
        this.items = items;
        this.mask = mask;
    }

    // A descriptor without a mask matches everything.
    public bool MatchesMask(uint value)
    {
        if (Mask == 0u)
            return true;

        // Any shared bit is enough: mask 0x6 matches value 0x2 but not value 0x1.
        return (Mask & value) != 0u;
    }
}

/// <summary>
/// Holds a label, an owning ProfileSettings, an integer count and a float ratio as plain settable
/// properties, with no logic or checks on any of them.
/// </summary>
internal class BoostEntry
{
    private string label;
    private ProfileSettings owner;
    private int count;
    private float ratio;

    public string Label
    {
        get { return label; }
        set { label = value; }
    }

    public ProfileSettings Owner
    {
        get { return owner; }
        set { owner = value; }
    }

    public int Count
    {
        get { return count; }
        set { count = value; }
    }

    public float Ratio
    {
        get { return ratio; }
        set { ratio = value; }
    }
}

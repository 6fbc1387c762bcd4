using EvbeFen;
using EvbeFen.Logging;

/// <summary>
/// Engine profile that takes everything from EcmProfileBase3 except its texts, block size and a
/// merged pair of parameter sets.
/// </summary>
internal class CombinedLogProfileA : EcmProfileBase3
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(50017);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(50050);
        }
    }

    /// <summary>
    /// Both files are loaded on every call and passed to Combine in this order before filtering by
    /// EcuType and key. Changing the order can change which entries win if the sets overlap.
    /// </summary>
    public override LogParam[] GetLogParams(string key)
    {
        EvbeFen.XmlFiles.XmlLogParamsFile first = EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(50158));
        EvbeFen.XmlFiles.XmlLogParamsFile second = EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(49672));
        return EvbeFen.XmlFiles.XmlLogParamsFile.Merge(new EvbeFen.XmlFiles.XmlLogParamsFile[]
        {
            first,
            second
        }).ToLogParams(this.EcuType, key);
    }

    /// <summary>
    /// 1572864 bytes is 1.5 MiB.
    /// </summary>
    public override int MaxBlockSize
    {
        get
        {
            return 1572864;
        }
    }

    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int DeriveOffset(int code)
    {
        switch (code)
        {
            case 61: return -2;
            default: return -1;
        }
    }
}

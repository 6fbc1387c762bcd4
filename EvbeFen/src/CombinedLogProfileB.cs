/*
 * Engine logging profile that takes all engine settings from EcmProfileBase3. It adds names, a log
 * parameter list merged from two XML files, and a larger block limit.
 */
using EvbeFen.Logging;

internal class CombinedLogProfileB : EcmProfileBase3
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(49823);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(49805);
        }
    }

    public override LogParam[] GetLogParams(string key)
    {
        // Both files are loaded on every call and nothing is cached.
        EvbeFen.XmlFiles.XmlLogParamsFile first = EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(49430));
        EvbeFen.XmlFiles.XmlLogParamsFile second = EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(49410));
        // Merge receives the two files in this order. ToLogParams is then given the Ecm type from
        // the base and the caller's key.
        return EvbeFen.XmlFiles.XmlLogParamsFile.Merge(new EvbeFen.XmlFiles.XmlLogParamsFile[]
        {
            first,
            second
        }).ToLogParams(this.EcuType, key);
    }

    /// <summary>
    /// 2097152 bytes, that is 2 × 1048576.
    /// </summary>
    public override int MaxBlockSize
    {
        get
        {
            return 2097152;
        }
    }
}

/*
 * Gives an EcuType.Tcm profile that shares TcmDefinition's transfer values and seed-key setting.
 * It reports checksum Stage6, RequestKind.Write access and its own SegmentMap. Text comes from
 * ResourceText by numeric id on each read, and the options and frame objects are built once per
 * instance.
 */
using EvbeFen;

internal class TcmDefinitionWithExtraData : NonDumpableBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35766);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35744);
        }
    }

    public override EvbeFen.EcuType EcuType
    {
        get
        {
            return EvbeFen.EcuType.Tcm;
        }
    }

    public override string FamilyName
    {
        get
        {
            return ResourceText.GetString(35738);
        }
    }

    public override bool RequiresSeedKey
    {
        get
        {
            return false;
        }
    }

    private readonly TransferOptions memoryLayout = new TransferOptions() { IsEnabled = false, IsAuthenticated = false, Timeout = 2017u, MaxSize = 2025u };

    public override TransferOptions MemoryLayout
    {
        get
        {
            return memoryLayout;
        }
    }

    public override bool SupportsFlash
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Stage6 here against Stage7 in TcmDefinition; AbsDefinition2 pairs Stage6 with Write the same
    /// way.
    /// </summary>
    public override Stage ChecksumScheme
    {
        get
        {
            return Stage.Stage6;
        }
    }

    public override RequestKind AccessMode
    {
        get
        {
            return RequestKind.Write;
        }
    }

    /// <summary>
    /// Only FilterMask is set; other FrameConfig members keep their constructor values.
    /// </summary>
    private readonly FrameConfig segmentMap = new FrameConfig() { FilterMask = 0 };
    public override FrameConfig SegmentMap
    {
        get
        {
            return segmentMap;
        }
    }
}

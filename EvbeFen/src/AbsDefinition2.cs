/*
 * Gives one EcuType.Abs controller profile as constant overrides of EcuDefinition. Text properties
 * call ResourceText.GetString by numeric id on each read. Flash and data read are reported as
 * supported and seed-key access as not needed. MemoryLayout and SegmentMap return objects built
 * once with the instance.
 */
using EvbeFen;

internal class AbsDefinition2 : EcuDefinition
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(34900);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(34875);
        }
    }

    public override EvbeFen.EcuType EcuType
    {
        get
        {
            return EvbeFen.EcuType.Abs;
        }
    }

    public override string FamilyName
    {
        get
        {
            return ResourceText.GetString(34849);
        }
    }

    public override bool RequiresSeedKey
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Shared by every MemoryLayout read of this instance; transfer is switched off and
    /// unauthenticated here.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions() { IsEnabled = false, IsAuthenticated = false, Timeout = 1924, MaxSize = 1925 };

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

    public override Stage ChecksumScheme
    {
        get
        {
            return Stage.Stage6;
        }
    }

    public override bool SupportsDataRead
    {
        get
        {
            return true;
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
    /// Only PrimaryAddress is set, from a one-byte array; other FrameConfig members keep their
    /// constructor values.
    /// </summary>
    private readonly FrameConfig segmentMap = new FrameConfig() { PrimaryAddress = new ProtocolInterpreter(new byte[] { 146 }) };
    public override FrameConfig SegmentMap
    {
        get
        {
            return segmentMap;
        }
    }
}

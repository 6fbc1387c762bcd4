/*
 * Gives one EcuType.Tcm profile on NonDumpableBase. Text properties come from ResourceText by
 * numeric id on each read, seed-key access is reported as not needed, and flash as supported with
 * checksum Stage7. AccessMode and SegmentMap are not overridden, so whatever NonDumpableBase
 * provides applies.
 */
using EvbeFen;
using EvbeFen.Logging;

internal class TcmDefinition : NonDumpableBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35836);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35822);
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
            return ResourceText.GetString(35795);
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
    /// Built once and shared across MemoryLayout reads; each value is one above the ECM bases' 2016
    /// and 2024.
    /// </summary>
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

    public override Stage ChecksumScheme
    {
        get
        {
            return Stage.Stage7;
        }
    }
}

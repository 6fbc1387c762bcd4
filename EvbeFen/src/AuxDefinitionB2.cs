/// <summary>
/// Supplies one EcuType.Aux profile on NonDumpableBase. Display, short and family names are fetched
/// from ResourceText by numeric id on each read, and seed-key access is reported as not needed.
/// MemoryLayout returns one TransferOptions built per instance, disabled and unauthenticated, with
/// Timeout 1847 and MaxSize 1855.
/// </summary>
internal class AuxDefinitionB2 : NonDumpableBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(34064);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(34058);
        }
    }

    public override EvbeFen.EcuType EcuType
    {
        get
        {
            return EvbeFen.EcuType.Aux;
        }
    }

    private readonly TransferOptions memoryLayout = new TransferOptions() { IsEnabled = false, IsAuthenticated = false, Timeout = 1847u, MaxSize = 1855u };

    public override string FamilyName
    {
        get
        {
            return ResourceText.GetString(34052);
        }
    }

    public override bool RequiresSeedKey
    {
        get
        {
            return false;
        }
    }

    public override TransferOptions MemoryLayout
    {
        get
        {
            return memoryLayout;
        }
    }
}

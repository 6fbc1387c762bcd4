/// <summary>
/// Describes one EcuType.Aux profile on NonDumpableBase, with names read from ResourceText by
/// numeric id on each access and no seed-key step. MemoryLayout hands back the same per-instance
/// TransferOptions every time. It is disabled and unauthenticated, and its Timeout 1841 and MaxSize
/// 1849 match AuxDefinitionF.
/// </summary>
internal class AuxDefinitionC2 : NonDumpableBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35576);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35570);
        }
    }

    public override EvbeFen.EcuType EcuType
    {
        get
        {
            return EvbeFen.EcuType.Aux;
        }
    }

    private readonly TransferOptions memoryLayout = new TransferOptions() { IsEnabled = false, IsAuthenticated = false, Timeout = 1841u, MaxSize = 1849u };

    public override string FamilyName
    {
        get
        {
            return ResourceText.GetString(35564);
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

/// <summary>
/// Provides an EcuType.Aux profile on NonDumpableBase, with names fetched from ResourceText by
/// numeric id per read and no seed-key step. Its TransferOptions is disabled and unauthenticated,
/// built once and returned on each MemoryLayout read. It carries the same Timeout 1841 and MaxSize
/// 1849 as AuxDefinitionC2.
/// </summary>
internal class AuxDefinitionF : NonDumpableBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35790);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35768);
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
            return ResourceText.GetString(35762);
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

/// <summary>
/// Defines an EcuType.Aux profile on NonDumpableBase that overrides the same members as the other
/// Aux profiles. It differs from them only in its text ids and in Timeout 1939 and MaxSize 1947.
/// Seed-key access is reported as not needed, and every MemoryLayout read shares one
/// TransferOptions.
/// </summary>
internal class AuxDefinitionD2 : NonDumpableBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35552);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35549);
        }
    }

    public override EvbeFen.EcuType EcuType
    {
        get
        {
            return EvbeFen.EcuType.Aux;
        }
    }

    private readonly TransferOptions memoryLayout = new TransferOptions() { IsEnabled = false, IsAuthenticated = false, Timeout = 1939u, MaxSize = 1947u };

    public override string FamilyName
    {
        get
        {
            return ResourceText.GetString(35542);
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

/// <summary>
/// Sets up an EcuType.Aux profile on NonDumpableBase whose three names come from ResourceText by
/// numeric id each time they are read, with RequiresSeedKey false. MemoryLayout returns a single
/// per-instance TransferOptions, disabled and unauthenticated, with Timeout 1824 and MaxSize 1832.
/// </summary>
internal class AuxEcuDefinition : NonDumpableBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(34197);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(34188);
        }
    }

    public override EvbeFen.EcuType EcuType
    {
        get
        {
            return EvbeFen.EcuType.Aux;
        }
    }

    private readonly TransferOptions memoryLayout = new TransferOptions() { IsEnabled = false, IsAuthenticated = false, Timeout = 1824, MaxSize = 1832 };

    public override string FamilyName
    {
        get
        {
            return ResourceText.GetString(34183);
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

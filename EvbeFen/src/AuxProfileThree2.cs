/*
 * Auxiliary profile on AuxProfileBase that adds only two resource-string names and its own
 * transfer limits.
 */
using EvbeFen;
using EvbeFen.XmlFiles;

internal class AuxProfileThree2 : AuxProfileBase
{
    public override string DisplayName => ResourceText.GetString(45557);
    public override string ShortName => ResourceText.GetString(45538);

    /// <summary>
    /// Both flags stay off; MaxSize is Timeout plus 32 (1870 + 32 = 1902).
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions
    {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 1870,
        MaxSize = 1902
    };

    public override TransferOptions MemoryLayout => memoryLayout;
}

/*
 * Auxiliary profile on AuxProfileBase that adds only two resource-string names and its own
 * transfer limits.
 */
using EvbeFen;
using EvbeFen.XmlFiles;

internal class AuxProfileOne2 : AuxProfileBase
{
    public override string DisplayName => ResourceText.GetString(45101);

    public override string ShortName => ResourceText.GetString(45082);

    /// <summary>
    /// Both flags stay off; MaxSize is Timeout plus 32 (1808 + 32 = 1840).
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions
    {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 1808,
        MaxSize = 1840
    };

    public override TransferOptions MemoryLayout => memoryLayout;
}

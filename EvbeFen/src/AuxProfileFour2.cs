/*
 * Auxiliary profile on AuxProfileBase that adds only two resource-string names and its own
 * transfer limits.
 */
using EvbeFen;
using EvbeFen.XmlFiles;

internal class AuxProfileFour2 : AuxProfileBase
{
    public override string DisplayName => ResourceText.GetString(45521);

    public override string ShortName => ResourceText.GetString(45518);

    /// <summary>
    /// Both flags stay off; MaxSize is Timeout plus 32 (1884 + 32 = 1916).
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions
    {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 1884,
        MaxSize = 1916
    };

    public override TransferOptions MemoryLayout => memoryLayout;
}

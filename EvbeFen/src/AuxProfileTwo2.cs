/*
 * Auxiliary profile on AuxProfileBase that adds only two resource-string names and its own
 * transfer limits.
 */
using EvbeFen;
using EvbeFen.XmlFiles;

internal class AuxProfileTwo2 : AuxProfileBase
{
    public override string DisplayName => ResourceText.GetString(45065);

    public override string ShortName => ResourceText.GetString(45062);

    /// <summary>
    /// Both flags stay off, and MaxSize is Timeout plus 32 (1860 + 32 = 1892), the same gap its
    /// sibling profiles use.
    /// </summary>
    private readonly TransferOptions memoryLayout =
        new TransferOptions
        {
            IsEnabled = false,
            IsAuthenticated = false,
            Timeout = 1860,
            MaxSize = 1892
        };

    public override TransferOptions MemoryLayout => memoryLayout;
}

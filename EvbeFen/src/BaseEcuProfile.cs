using EvbeFen;

/// <summary>
/// Base for ECM profiles that flash with the Stage3 checksum scheme and Read access; the limits
/// match the Drabetix ECM profiles.
/// </summary>
internal abstract class BaseEcuProfile : EcmCommandSetBase
{
    private readonly TransferOptions memoryLayout = new TransferOptions
    {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 2016,
        MaxSize = 2024
    };

    public override TransferOptions MemoryLayout => memoryLayout;

    public override bool SupportsFlash => true;

    public override Stage ChecksumScheme => Stage.Stage3;

    public override bool SupportsDataRead => true;

    public override RequestKind AccessMode => RequestKind.Read;

    public override string DefaultLabel => ResourceText.GetString(46822);

    /// <summary>
    /// Maps the single name NameFor768 to NameFor16900; any other value, null included, is returned
    /// as is.
    /// </summary>
    public override string NormalizeValue(string value)
    {
        if (value == ParameterNames.NameFor768)
        {
            return ParameterNames.NameFor16900;
        }
        return value;
    }
}

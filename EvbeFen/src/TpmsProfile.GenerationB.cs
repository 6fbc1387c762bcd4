/*
 * Profile of EcuType Tpms on AuxDefinitionBase with its own names, alias, transfer limits, Stage8
 * checksums and Routine access; it needs no seed key.
 */
using EvbeFen;
using EvbeFen.XmlFiles;

internal class TpmsProfile : AuxDefinitionBase
{
    /// <summary>
    /// MaxSize is Timeout plus 32 (1880 + 32 = 1912), the same gap as the AuxProfileBase
    /// subclasses.
    /// </summary>
    private readonly TransferOptions memoryLayout =
        new TransferOptions
        {
            IsEnabled = false,
            IsAuthenticated = false,
            Timeout = 1880,
            MaxSize = 1912
        };

    /// <summary>
    /// This resource text is looked up once, when the instance is built.
    /// </summary>
    private readonly string[] aliasNames = { ResourceText.GetString(45127) };

    public override string DisplayName => ResourceText.GetString(45177);

    public override string ShortName => ResourceText.GetString(45173);

    public override EcuType EcuType => EcuType.Tpms;

    public override string FamilyName => ResourceText.GetString(45157);

    public override bool RequiresSeedKey => false;

    public override TransferOptions MemoryLayout => memoryLayout;

    public override string[] AliasNames => aliasNames;

    public override Stage ChecksumScheme => Stage.Stage8;

    public override RequestKind AccessMode => RequestKind.Routine;

    public override string DefaultLabel => ResourceText.GetString(45144);
}

/*
 * Profile of EcuType Tcm on AuxDefinitionBase that sets only names, no seed key and its transfer
 * limits; every member it does not override comes from the base class.
 */
using EvbeFen;
using EvbeFen.XmlFiles;

internal class TcmProfile2 : AuxDefinitionBase
{
    /// <summary>
    /// MaxSize is Timeout plus 8 (2017 + 8 = 2025).
    /// </summary>
    private readonly TransferOptions memoryLayout =
        new TransferOptions
        {
            IsEnabled = false,
            IsAuthenticated = false,
            Timeout = 2017,
            MaxSize = 2025
        };

    public override string DisplayName => ResourceText.GetString(45240);

    public override string ShortName => ResourceText.GetString(45237);

    public override EcuType EcuType => EcuType.Tcm;

    public override string FamilyName => ResourceText.GetString(45230);

    public override bool RequiresSeedKey => false;

    public override TransferOptions MemoryLayout => memoryLayout;

    public override string DefaultLabel => ResourceText.GetString(45213);
}

using EvbeFen;

/// <summary>
/// Transmission profile. It overrides AuxBase's SupportsRead to allow reads, and writes stay
/// enabled.
/// </summary>
class TcmProfileA : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(55933);
    public override string Description
        => StringTable.GetString(56062);
    public override EcuType EcuKind
        => EcuType.Tcm;
    public override string ModuleName
        => StringTable.GetString(56043);
    public override bool IsEcm
        => false;

    /// <summary>
    /// Request 2017 (0x7E1) and response 2025 (0x7E9) sit one above the engine IDs, keeping the
    /// plus-8 gap.
    /// </summary>
    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    ) =>
        new()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId
                = 2017U, ResponseId = 2025U
        };


    public override bool SupportsRead => true;


    public override ProfileCategory DataLayout
        => ProfileCategory.Default;
}

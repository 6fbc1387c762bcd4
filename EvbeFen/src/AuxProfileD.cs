using EvbeFen;

/// <summary>
/// Auxiliary unit on request 1798, response 1806.
/// </summary>
class AuxProfileD : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(61157);
    public override string Description
        => StringTable.GetString(60699);
    public override EcuType EcuKind
        => EcuType.Aux;
    public override string ModuleName
        => StringTable.GetString(60708);
    public override bool IsEcm
        => false;

    /// <summary>
    /// The response ID is the request ID plus 8 (0x706 to 0x70E). Changing one without the other
    /// breaks replies.
    /// </summary>
    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    ) =>
        new()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 1798U, ResponseId = 1806U
        };
}

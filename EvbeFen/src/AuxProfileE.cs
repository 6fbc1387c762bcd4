using EvbeFen;

/// <summary>
/// Auxiliary unit on request 1824, response 1832.
/// </summary>
class AuxProfileE : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(60853);
    public override string Description
        => StringTable.GetString(60870);
    public override EcuType EcuKind
        => EcuType.Aux;
    public override string ModuleName
        => StringTable.GetString(60660);
    public override bool IsEcm
        => false;

    /// <summary>
    /// The response ID is the request ID plus 8 (0x720 to 0x728). Changing one without the other
    /// breaks replies.
    /// </summary>
    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    ) =>
        new()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 1824U, ResponseId = 1832U
        };
}

using EvbeFen;

/// <summary>
/// Auxiliary unit on request 1830, response 1838.
/// </summary>
class AuxProfileC : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(61130);
    public override string Description
        => StringTable.GetString(61183);
    public override EcuType EcuKind
        => EcuType.Aux;
    public override string ModuleName
        => StringTable.GetString(61162);
    public override bool IsEcm
        => false;

    /// <summary>
    /// The response ID is the request ID plus 8 (0x726 to 0x72E). Changing one without the other
    /// breaks replies.
    /// </summary>
    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    ) =>
        new()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 1830U, ResponseId = 1838U
        };
}

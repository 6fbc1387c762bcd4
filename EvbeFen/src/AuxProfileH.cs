using EvbeFen;

/// <summary>
/// Auxiliary unit on request 1939, response 1947.
/// </summary>
class AuxProfileH : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(55142);
    public override string Description
        => StringTable.GetString(54994);
    public override EcuType EcuKind
        => EcuType.Aux;
    public override string ModuleName
    => StringTable.GetString(54983);
    public override bool IsEcm
        => false;

    /// <summary>
    /// The response ID is the request ID plus 8 (0x793 to 0x79B).
    /// </summary>
    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    ) =>
        new()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 1939U, ResponseId = 1947U
        };
}

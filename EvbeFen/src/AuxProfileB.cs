using EvbeFen;

/// <summary>
/// Auxiliary unit on request 1840, response 1848.
/// </summary>
class AuxProfileB : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(61099);
    public override string Description
        => StringTable.GetString(61144);
    public override EcuType EcuKind
        => EcuType.Aux;
    public override string ModuleName
        => StringTable.GetString(61134);
    public override bool IsEcm
        => false;

    /// <summary>
    /// The response ID is the request ID plus 8 (0x730 to 0x738). This must stay in step with the
    /// unit's addressing.
    /// </summary>
    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    ) =>
        new()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 1840U, ResponseId = 1848U
        };
}

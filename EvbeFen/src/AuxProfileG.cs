using EvbeFen;

/// <summary>
/// Auxiliary unit on request 1841, response 1849, the same IDs as AuxProfileI.
/// </summary>
class AuxProfileG : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(53589);
    public override string Description
        => StringTable.GetString(53307);
    public override EcuType EcuKind
        => EcuType.Aux;
    public override string ModuleName
        => StringTable.GetString(55052);
    public override bool IsEcm
        => false;

    /// <summary>
    /// The response ID is the request ID plus 8 (0x731 to 0x739).
    /// </summary>
    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    ) =>
        new()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 1841U, ResponseId = 1849U
        };
}

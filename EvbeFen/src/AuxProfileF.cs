using EvbeFen;

/// <summary>
/// Auxiliary unit on request 1847, response 1855.
/// </summary>
class AuxProfileF : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(53505);
    public override string Description
        => StringTable.GetString(53551);
    public override EcuType EcuKind
        => EcuType.Aux;
    public override string ModuleName
        => StringTable.GetString(53593);
    public override bool IsEcm
        => false;

    /// <summary>
    /// The response ID is the request ID plus 8 (0x737 to 0x73F). Changing one without the other
    /// breaks replies.
    /// </summary>
    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    ) =>
        new()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 1847U, ResponseId = 1855U
        };
}

using EvbeFen;

/// <summary>
/// Auxiliary unit that shares request 1841 and response 1849 with AuxProfileG. Only the strings
/// differ.
/// </summary>
class AuxProfileI : AuxBase
{
    public override string DisplayName
        => StringTable.GetString(55582);
    public override string Description
        => StringTable.GetString(55631);
    public override EcuType EcuKind
        => EcuType.Aux;
    public override string ModuleName
        => StringTable.GetString(55621);
    public override bool IsEcm
        => false;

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

using EvbeFen;

/// <summary>
/// Auxiliary unit profile that inherits AuxBase's flags, so it cannot be read but can be written,
/// over the Restricted protocol.
/// </summary>
class AuxProfileA : AuxBase
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(49835);
        }
    }
    public override string Description
    {
        get
        {
            return StringTable.GetString(49857);
        }
    }
    public override EcuType EcuKind
    {
        get
        {
            return EcuType.Aux;
        }
    }
    public override string ModuleName
    {
        get
        {
            return StringTable.GetString(49911);
        }
    }
    public override bool IsEcm
    {
        get
        {
            return false;
        }
    }

    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    )
    {
        // Standard 11-bit IDs. The response ID is the request ID plus 8: 1844 (0x734) answers on
        // 1852 (0x73C).
        return new AddressRange2()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 1844U, ResponseId = 1852U
        };
    }
}

using EvbeFen;

/// <summary>
/// Variant of the key-mask base with two-byte masks, the Restricted protocol and the Default
/// layout. Its validator byte matches EcmSecureProfile.
/// </summary>
abstract class EcmSecureMaskedBaseTwo : EcuInfo2
{
    public override EcuType EcuKind
        => EcuType.Ecm;
    public override string ModuleName
        => StringTable.GetString(54426);
    public override bool IsEcm
        => true;
    public override CalibrationIdType CalibrationIdKind
        => CalibrationIdType.ObdStandardFirst6;
    public override bool HasVinSupport
       => true;
    public override VinType VinKind
       => VinType.ObdStandard;

    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    )
    {
        return new AddressRange2()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 2016U, ResponseId = 2024U
        };
    }


    public override bool HasKeyMask
       => true;
    public override byte[] KeyMaskOne => keyMaskOne;
    public override byte[] KeyMaskTwo => keyMaskTwo;
    public override byte[] KeyMaskThree => keyMaskThree;
    public override byte[] KeyMaskFour => keyMaskFour;
    /// <summary>
    /// Each mask here is two bytes. Code reading these masks must not assume the three-byte length
    /// used in EcmSecureMaskedBase.
    /// </summary>
    readonly byte[] keyMaskOne
        = new byte[] { 0x22, 0x3F };
    readonly byte[] keyMaskTwo
        = new byte[] { 0x22, 0x3E };
    readonly byte[] keyMaskThree
        = new byte[] { 0x22, 0x41 };
    readonly byte[] keyMaskFour
        = new byte[] { 0x22, 0xFF };
    public override bool SupportsRead => true;
    public override ProfileCategory DataLayout
        => ProfileCategory.Default;
    public override bool SupportsWrite => true;
    public override ProtocolType Protocol
        => ProtocolType.Restricted;
    public override ProtocolSettings SecurityAccess
        => securityAccess;
    readonly ProtocolSettings securityAccess = new()
    {
        Validator
            = new FrameValidator(new byte[] { 0x03 })
    };
}

using System;
using EvbeFen;
using EvbeFen.Logging;

/// <summary>
/// Base for engine profiles that use key masks. The calibration ID type is limited to the first six
/// characters. Subclasses add the read size, data type and read length.
/// </summary>
abstract class EcmSecureMaskedBase : EcuInfo2
{
    public override string Description
        => StringTable.GetString(54070);
    public override EcuType EcuKind
        => EcuType.Ecm;
    public override string ModuleName
        => StringTable.GetString(53765);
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


    /// <summary>
    /// When HasKeyMask is true, all four KeyMask properties must return arrays. Here each is three
    /// bytes long.
    /// </summary>
    public override bool HasKeyMask
       => true;
    public override byte[] KeyMaskOne => keyMaskOne;
    public override byte[] KeyMaskTwo => keyMaskTwo;
    public override byte[] KeyMaskThree => keyMaskThree;
    public override byte[] KeyMaskFour => keyMaskFour;
    /// <summary>
    /// These arrays are readonly references but their contents are mutable. A caller that writes
    /// into a returned array changes it for this profile instance.
    /// </summary>
    readonly byte[] keyMaskOne
        = new byte[] { 0x22, 0x3F, 0x3F };
    readonly byte[] keyMaskTwo
        = new byte[] { 0x22, 0x3F, 0x3E };
    readonly byte[] keyMaskThree
        = new byte[] { 0x22, 0x3F, 0x41 };
    readonly byte[] keyMaskFour
        = new byte[] { 0x22, 0x3F, 0x70 };
    public override bool SupportsRead => true;
    public override ProfileCategory DataLayout
        => ProfileCategory.Standard;
    public override bool SupportsWrite => true;
    public override ProtocolType Protocol
        => ProtocolType.Unrestricted;
    public override Type ResultType
        => typeof(PairMap);
    public override ProtocolSettings SecurityAccess
        => securityAccess;
    readonly ProtocolSettings securityAccess = new()
    {
        Validator = new FrameValidator(new byte[]
        {
            0x81
        })
    };

    /// <summary>
    /// Shared logging template for every subclass. Subclasses do not override it.
    /// </summary>
    public override LogParam[] BuildLogParams(string calibrationId)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(53883))
            .ToLogParams(EcuKind, calibrationId);
    }
}

using EvbeFen;

/// <summary>
/// Like EcmBase but with its own module name and no read, write or result-type defaults. Each
/// subclass must supply those itself.
/// </summary>
abstract class EcmSecureBase : EcuInfo2
{
    public override EcuType EcuKind
        => EcuType.Ecm;
    public override string ModuleName
        => StringTable.GetString(59400);
    public override bool IsEcm
        => true;
    public override CalibrationIdType CalibrationIdKind
        => CalibrationIdType.ObdStandard;
    public override bool HasVinSupport
       => true;
    public override VinType VinKind
       => VinType.ObdStandard;

    public override AddressRange2 GetAddressRange
    (
        ReadContext context
    )
    {
        // These are the same request and response IDs as EcmBase, 2016 and 2024.
        return new AddressRange2()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 2016U, ResponseId = 2024U
        };
    }
}

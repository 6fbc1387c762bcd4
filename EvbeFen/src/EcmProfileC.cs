using EvbeFen;
using EvbeFen.Logging;

/// <summary>
/// Self-contained engine profile that does not inherit from EcmBase, so it repeats the standard
/// addressing and VIN settings. It uses the Default layout and the Restricted protocol, and
/// overrides neither SecurityAccess nor ResultType.
/// </summary>
class EcmProfileC : EcuInfo2
{
    public override string DisplayName
        => StringTable.GetString(54978);
    public override string Description
        => StringTable.GetString(55023);
    public override EcuType EcuKind
        => EcuType.Ecm;
    public override string ModuleName
        => StringTable.GetString(54555);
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
        // 2016 and 2024 are the same request and response pair the other engine profiles use.
        return new AddressRange2()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 2016U, ResponseId = 2024U
        };
    }


    public override bool SupportsRead => true;


    public override ProfileCategory DataLayout
        => ProfileCategory.Default;


    public override bool SupportsWrite => true;


    public override ProtocolType Protocol
        => ProtocolType.Restricted;

    public override LogParam[] BuildLogParams(string calibrationId) =>
        EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(54642))
            .ToLogParams(EcuKind, calibrationId);
}

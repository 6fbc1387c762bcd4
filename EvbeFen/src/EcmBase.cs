using System;
using EvbeFen;

/// <summary>
/// Base for engine profiles on the standard engine addresses. Reads produce LargeKeyMap, and
/// subclasses choose the protocol, layout and logging template.
/// </summary>
abstract class EcmBase : EcuInfo2
{
    public override EcuType EcuKind
        => EcuType.Ecm;
    public override string ModuleName
        => StringTable.GetString(60324);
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
        // 2016 (0x7E0) is the request ID and 2024 (0x7E8) the reply, 8 higher, as on the other
        // units.
        return new AddressRange2()
        {
            IsExtendedId = false, UseExtendedAddressing = false,
            RequestId = 2016U, ResponseId = 2024U
        };
    }

    public override bool SupportsRead => true;

    public override bool SupportsWrite => true;

    public override Type ResultType
        => typeof(LargeKeyMap);
}

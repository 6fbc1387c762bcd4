using System;
using EvbeFen.Logging;

/// <summary>
/// Restricted-protocol engine profile whose validator byte differs from the Unrestricted profiles.
/// It allows two retries.
/// </summary>
class EcmSecureProfile : EcmSecureBase
{
    public override string DisplayName
        => StringTable.GetString(61377);
    public override string Description
        => StringTable.GetString(61422);
    public override bool SupportsRead => true;
    public override ProfileCategory DataLayout
        => ProfileCategory.Standard;
    public override bool SupportsWrite => true;
    public override ProtocolType Protocol
         => ProtocolType.Restricted;
    public override Type ResultType
         => typeof(SmallKeyMap);

    public override ProtocolSettings SecurityAccess
        => securityAccess;
    readonly ProtocolSettings securityAccess = new()
    {
        Validator = new FrameValidator(new byte[]
        {
            0x03
        })
    };
    /// <summary>
    /// This overrides the base retry count. Raising it repeats the security exchange more times on
    /// failure.
    /// </summary>
    public override int RetryCount
        => 2;
    public override LogParam[] BuildLogParams(string calibrationId)
        => EvbeFen.XmlFiles.XmlLogParamsFile.Load
        (
            StringTable.GetString(61001)
        )
        .ToLogParams(EcuKind, calibrationId);
}

using System;
using EvbeFen.Logging;

/// <summary>
/// Picks between two logging templates based on the calibration ID prefix. Reads produce
/// SmallKeyMap.
/// </summary>
class EcmStartsWithProfile : EcmSecureBase
{
    public override string DisplayName
        => StringTable.GetString(59393);
    public override string Description
        => StringTable.GetString(59438);
    public override bool SupportsRead => true;

    public override ProfileCategory DataLayout
         => ProfileCategory.Alternate;
    public override bool SupportsWrite => true;
    public override ProtocolType Protocol
         => ProtocolType.Unrestricted;
    public override Type ResultType
         => typeof(SmallKeyMap);
    public override ProtocolSettings SecurityAccess
         => securityAccess;
    readonly ProtocolSettings securityAccess = new()
    {
        Validator
            = new FrameValidator(new byte[] { 0x81 })
    };
    public override LogParam[] BuildLogParams(string calibrationId)
    {
        // If the ID starts with any of the three table prefixes, template 61221 is used; otherwise
        // 61258. The match is ordinal-insensitive only to culture, not to case. A null
        // calibrationId throws here.
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(
            (calibrationId.StartsWith(StringTable.GetString(59472),
             System.StringComparison.InvariantCulture) ||
             calibrationId.StartsWith(StringTable.GetString(59468),
             System.StringComparison.InvariantCulture)
            || calibrationId.StartsWith(StringTable.GetString(59614),
             System.StringComparison.InvariantCulture)) ?
                StringTable.GetString(61221)
                : StringTable.GetString(61258)
            ).ToLogParams(EcuKind, calibrationId);
    }
}

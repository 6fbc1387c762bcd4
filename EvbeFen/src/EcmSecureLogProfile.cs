using EvbeFen.Logging;

/// <summary>
/// Engine profile over the Unrestricted protocol. Its security access is checked with a one-byte
/// frame validator.
/// </summary>
class EcmSecureLogProfile : EcmBase
{
    public override string DisplayName
        => StringTable.GetString(60113);
    public override string Description
        => StringTable.GetString(60158);
    public override ProfileCategory DataLayout
         => ProfileCategory.Standard;
    public override ProtocolType Protocol
         => ProtocolType.Unrestricted;

    public override ProtocolSettings SecurityAccess
         => securityAccess;

    /// <summary>
    /// One instance per profile object, created once and returned by SecurityAccess on every
    /// access.
    /// </summary>
    readonly ProtocolSettings securityAccess = new()
    {
        Validator
            = new FrameValidator(new byte[] { 0x81 })
    };
    public override LogParam[] BuildLogParams(string calibrationId) =>
        EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(60137))
        .ToLogParams(EcuKind, calibrationId);
}

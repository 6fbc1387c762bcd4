using EvbeFen.Logging;

/// <summary>
/// Engine profile with the Default layout over the Restricted protocol. It sets no SecurityAccess
/// of its own.
/// </summary>
class EcmLogProfileA : EcmBase
{
    public override string DisplayName
        => StringTable.GetString(60394);
    public override string Description
        => StringTable.GetString(59939);
    public override ProfileCategory DataLayout
        => ProfileCategory.Default;
    public override ProtocolType Protocol
        => ProtocolType.Restricted;
    /// <summary>
    /// The template string is resolved on every call, and the calibration ID is passed through to
    /// Build unchanged.
    /// </summary>
    public override LogParam[] BuildLogParams(string calibrationId) =>
        EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(60074))
        .ToLogParams(EcuKind, calibrationId);
}

using EvbeFen.Logging;

/// <summary>
/// Same as EcmLogProfileA except for the Standard layout and its own logging template.
/// </summary>
class EcmLogProfileB : EcmBase
{
    public override string DisplayName
        => StringTable.GetString(59663);
    public override string Description
        => StringTable.GetString(59708);
    public override ProfileCategory DataLayout
         => ProfileCategory.Standard;
    public override ProtocolType Protocol
         => ProtocolType.Restricted;
    public override LogParam[] BuildLogParams(string calibrationId) =>
        EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(59874))
        .ToLogParams(EcuKind, calibrationId);
}

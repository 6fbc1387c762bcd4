using EvbeFen.Logging;

/// <summary>
/// Logging-only specialisation of the two-byte-mask base, with its own name, description and
/// template.
/// </summary>
class EcmLogProfileC : EcmSecureMaskedBaseTwo
{
    public override string DisplayName
        => StringTable.GetString(54673);
    public override string Description
        => StringTable.GetString(54307);

    public override LogParam[] BuildLogParams(string calibrationId)
        => EvbeFen.XmlFiles.XmlLogParamsFile.Load
        (
            StringTable.GetString(54390)
        )
            .ToLogParams(EcuKind, calibrationId);
}

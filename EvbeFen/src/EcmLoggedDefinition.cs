/// <summary>
/// Completes EcmLoggedBaseDefinition with its own display texts and a LoadLogParams that reloads
/// the XML file named by resource 35416 on every call. It passes EcuType.Ecm and the caller's
/// identifier to ToLogParams.
/// </summary>
internal class EcmLoggedDefinition : EcmLoggedBaseDefinition
{
    public override EvbeFen.Logging.LogParam[] LoadLogParams(string identifier)
    {
        var logParamsFile = EvbeFen.XmlFiles.XmlLogParamsFile.Load(ResourceText.GetString(35416));
        var logParams = logParamsFile.ToLogParams(EcuType, identifier);
        return logParams;
    }

    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35471);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35442);
        }
    }
}

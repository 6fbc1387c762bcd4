/*
 * Completes EcmLoggedBaseDefinition with display texts, a per-call XML parameter load from
 * resource 35348, RetryCount 2097152 and ReadDelay 225.
 */
using EvbeFen.Logging;

internal class EcmLoggedTwoMegabyteDefinition : EcmLoggedBaseDefinition
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35399);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35372);
        }
    }

    public override EvbeFen.Logging.LogParam[] LoadLogParams(string identifier)
    {
        var logParamsFile = EvbeFen.XmlFiles.XmlLogParamsFile.Load(ResourceText.GetString(35348));
        var logParams = logParamsFile.ToLogParams(EcuType, identifier);
        return logParams;
    }

    /// <summary>
    /// Twice the 1048576 used by the EcmDefinitionBase profiles; ReadDelay below is also larger,
    /// 225 against 155.
    /// </summary>
    public override int RetryCount
    {
        get
        {
            return 2097152;
        }
    }

    public override int ReadDelay
    {
        get
        {
            return 225;
        }
    }
}

/// <summary>
/// Same RetryCount and ReadDelay as EcmDefinitionOneMegabyte on the same base; only the display
/// text id differs.
/// </summary>
internal class EcmDefinitionOneMegabyteAlt : EcmDefinitionBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(34094);
        }
    }

    public override int RetryCount
    {
        get
        {
            return 1048576;
        }
    }

    public override int ReadDelay
    {
        get
        {
            return 155;
        }
    }
}

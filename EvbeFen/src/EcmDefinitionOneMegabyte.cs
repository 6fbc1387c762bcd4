/// <summary>
/// Adds display text, RetryCount 1048576 and ReadDelay 155 to EcmDefinitionBase, inheriting every
/// other setting.
/// </summary>
internal class EcmDefinitionOneMegabyte : EcmDefinitionBase
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(34109);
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

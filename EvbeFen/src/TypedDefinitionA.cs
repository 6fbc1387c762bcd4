/// <summary>
/// Adds only display and short name texts to EcmBaseProfile; every other setting is inherited.
/// </summary>
internal class TypedDefinitionA : EcmBaseProfile
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35002);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(34980);
        }
    }
}

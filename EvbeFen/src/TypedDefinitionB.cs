/// <summary>
/// Like TypedDefinitionA, adds only its two text ids to EcmBaseProfile and inherits the rest.
/// </summary>
internal class TypedDefinitionB : EcmBaseProfile
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(34945);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(34923);
        }
    }
}

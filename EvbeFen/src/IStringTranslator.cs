/// <summary>
/// Turns one string into its translated form through a single method.
/// </summary>
internal interface IStringTranslator
{
    string Translate(string text);
}

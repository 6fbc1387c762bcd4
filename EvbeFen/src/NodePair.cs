/// <summary>
/// Groups two Node references, First and Second, in one object.
/// </summary>
internal sealed class NodePair
{
    internal Node First;
    internal Node Second;
}

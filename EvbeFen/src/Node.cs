/// <summary>
/// Holds a ushort code, an end flag, and Left and Right links to other nodes.
/// </summary>
internal sealed class Node
{
    internal bool IsEnd;
    internal ushort Code;
    internal Node Left;
    internal Node Right;
}

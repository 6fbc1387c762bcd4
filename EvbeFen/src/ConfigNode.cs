/// <summary>
/// How a module's block reads are laid out: the session entered first (Info) and the offset,
/// length, stride and count of the fields in a reply (Left, Top, Right, Bottom).
/// </summary>
internal class ConfigNode
{
    public PayloadReplayer Info { get; set; }
    public int Left { get; set; }
    public int Top { get; set; }
    public int Right { get; set; }
    public int Bottom { get; set; }
}

/// <summary>
/// How a module's block reads are laid out: the session entered first (Format) and the offset,
/// length, stride and count of the fields in a reply.
/// </summary>
internal class ReaderContext
{
    public ProtocolInterpreter Format { get; set; }
    public int Offset { get; set; }
    public int Length { get; set; }
    public int Stride { get; set; }
    public int Count { get; set; }
}

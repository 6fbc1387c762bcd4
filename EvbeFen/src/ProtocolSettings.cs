/// <summary>
/// What a logging connection applies before its reads (Validator) and whether logging keeps its
/// keys in one slot (Enabled).
/// </summary>
internal class ProtocolSettings
{
    public FrameValidator Validator { get; set; }
    public bool Enabled { get; set; }
}

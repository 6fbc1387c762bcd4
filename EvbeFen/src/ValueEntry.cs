/// <summary>
/// Read-only record of a label, the FileKind it belongs to and a highlight flag that defaults to
/// false. All three values are fixed once the object is constructed.
/// </summary>
internal class ValueEntry
{
    private readonly FileKind source;
    private readonly string label;
    private readonly bool highlighted;

    public FileKind Source { get { return source; } }

    public string Label { get { return label; } }

    public bool Highlighted { get { return highlighted; } }

    public ValueEntry(FileKind source, string label, bool highlighted = false)
    {
        this.source = source;
        this.label = label;
        this.highlighted = highlighted;
    }
}

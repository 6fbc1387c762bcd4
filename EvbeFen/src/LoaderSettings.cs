/// <summary>
/// Immutable settings that pair a ProcessingStep source with a name and a read-only flag, which
/// defaults to false; the constructor fixes all three values.
/// </summary>
internal class LoaderSettings
{
    // state
    private readonly ProcessingStep source;
    private readonly string name;
    private readonly bool isReadOnly;

    // properties
    public ProcessingStep Source => source;
    public string Name => name;
    public bool IsReadOnly => isReadOnly;

    public LoaderSettings(ProcessingStep source, string name, bool isReadOnly = false)
    {
        this.source = source;
        this.name = name;
        this.isReadOnly = isReadOnly;
    }
}

/// <summary>
/// Read-only value holding a command's name, its kind and its argument array; the constructor takes
/// the kind as a byte and casts it to StatusFlags2 without a range check.
/// </summary>
internal struct CommandSpec
{
    private readonly string name;
    private readonly StatusFlags2 kind;
    private readonly string[] arguments;

    public string Name
    {
        get { return name; }
    }

    public StatusFlags2 Kind
    {
        get { return kind; }
    }

    public string[] Arguments
    {
        get { return arguments; }
    }

    public CommandSpec(string name, byte kind, string[] arguments)
    {
        this.name = name;
        this.kind = (StatusFlags2)kind;
        this.arguments = arguments;
    }
}

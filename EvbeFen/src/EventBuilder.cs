/// <summary>
/// Base for types that each produce one EventMessage through Build.
/// </summary>
internal abstract class EventBuilder
{
    public abstract EventMessage Build();
}

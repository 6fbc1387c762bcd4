/// <summary>
/// A vehicle-wide step that a provider runs on the vehicle interface before its ECUs are read or
/// cleared (EcuProvider.Options).
/// </summary>
internal abstract class SessionTask
{
    public abstract void Run(IEcuSession session);
}

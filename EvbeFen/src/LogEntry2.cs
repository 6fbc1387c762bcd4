/// <summary>
/// Pairs an EcuDefinition with a log parameter in a mutable struct that is copied on assignment.
/// </summary>
internal struct LogEntry2
{
    public EcuDefinition Source;
    public EvbeFen.Logging.LogParam Parameter;
}

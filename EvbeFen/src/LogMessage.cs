using EvbeFen.Logging;

/// <summary>
/// The log params chosen for one ECU.
/// </summary>
internal class LogMessage
{
    public LogMessage(EcuDefinition header, LogParam[] parameters)
    {
        Header = header;
        Parameters = parameters;
    }

    public EcuDefinition Header { get; }
    public LogParam[] Parameters { get; }
}

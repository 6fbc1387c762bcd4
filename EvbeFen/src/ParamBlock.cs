using EvbeFen.Logging;

/// <summary>
/// The log params chosen for one ECU.
/// </summary>
internal class ParamBlock
{
    public ParamBlock(EcuInfo2 header, LogParam[] parameters)
    {
        Header = header;
        Parameters = parameters;
    }

    public EcuInfo2 Header { get; }
    public LogParam[] Parameters { get; }
}

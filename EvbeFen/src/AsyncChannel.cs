/*
 * Base for an EcuService whose subclasses supply async connect and disconnect; it keeps the
 * provider's EcmEntry as session plus a ProtocolHandler2 built from it, and ties the connection to
 * start and stop.
 */
using System.Threading.Tasks;

internal abstract class AsyncChannel : EcuService
{
    public const int ShortTimeout = 15000;

    public const int LongTimeout = 45000;

    private readonly ProtocolHandler2 _errors;
    private readonly EcuInfo2 _session;

    public abstract Task ConnectAsync();

    public abstract Task DisconnectAsync();

    protected ProtocolHandler2 Errors
    {
        get { return _errors; }
    }

    protected EcuInfo2 Session
    {
        get { return _session; }
    }

    public AsyncChannel(
        IEcuSession session,
        EcuProvider provider)
        : base(session, provider)
    {
        // Session must be assigned before this line, because CreateRequest reads it through the
        // Session property.
        _session = provider.EcmEntry;
        _errors = CreateRequest(Session);
    }

    /// <inheritdoc />
    protected override void OnStart()
    {
        base.OnStart();
        // The connection opens after the base start and, in OnStop, closes before the base stop,
        // so it nests inside the base lifecycle.
        OpenConnection(Session, Errors);
    }

    /// <inheritdoc />
    protected override void OnStop()
    {
        CloseConnection(Session, Errors);
        base.OnStop();
    }
}

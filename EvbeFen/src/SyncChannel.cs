/// <summary>
/// Synchronous counterpart on BackgroundDispatcher with the same session, handler and start/stop
/// connection handling, plus sending where TrySend repeats an exchange once after ResetPending on
/// Success2, and SendWithRetry wraps bytes and retries.
/// </summary>
internal abstract class SyncChannel : BackgroundDispatcher
{
    private readonly ProtocolHandler2 _errors;
    private readonly EcuInfo2 _session;

    protected abstract void ResetPending();

    protected ProtocolHandler2 Errors
    {
        get { return _errors; }
    }

    protected EcuInfo2 Session
    {
        get { return _session; }
    }

    public SyncChannel(
        IEcuSession session,
        EcuProvider provider)
        : base(session, provider)
    {
        _session = provider.EcmEntry;
        _errors = CreateRequest(Session);
    }

    /// <inheritdoc />
    protected override void OnStart()
    {
        base.OnStart();
        OpenConnection(Session, Errors);
    }

    /// <inheritdoc />
    protected override void OnStop()
    {
        CloseConnection(Session, Errors);
        base.OnStop();
    }

    protected void SendWithRetry(byte[] data)
    {
        var request = new Request((byte)48, data);

        // Up to three attempts: any status besides Success or Retry throws at once, while three
        // Retry results end the loop with Retry still set, which the check after the loop turns
        // into an exception.
        int retryCount = 0;
        FaultCode status;
        do
        {
            Response result;
            status = TrySend(request, out result);
            retryCount++;

            if (status != FaultCode.Success &&
                status != FaultCode.Retry)
            {
                throw ProtocolHandler2.ToException(status);
            }
        } while (status == FaultCode.Retry && retryCount < 3);

        if (status != FaultCode.Success)
            throw ProtocolHandler2.ToException(status);
    }

    protected FaultCode TrySend(
        Request request,
        out Response result)
    {
        var status = Errors.TryExchange(
            request,
            out result);

        // On Success2 the subclass resets its pending state and the same request is sent once
        // more; that second status is returned as is.
        if (status == FaultCode.Success2)
        {
            ResetPending();
            status = Errors.TryExchange(
                request,
                out result);
        }

        return status;
    }
}

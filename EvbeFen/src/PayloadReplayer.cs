/// <summary>
/// A diagnostic session change sent to a module: the bytes follow the session control service.
/// </summary>
internal class PayloadReplayer
{
    private readonly byte[] sessionBytes;

    public PayloadReplayer(byte[] sessionBytes)
    {
        this.sessionBytes = sessionBytes;
    }

    protected byte[] SessionBytes => sessionBytes;

    /// <summary>
    /// Sends the session control request (service 16) with the bytes; a refusal or no reply
    /// throws, so the caller's connection is not used in the wrong session.
    /// </summary>
    public virtual void Replay(ProtocolHandler2 handler)
    {
        handler.SendAndReceive(new Request(16, sessionBytes));
    }
}

/// <summary>
/// The diagnostic session a module enters before it is logged: the bytes follow the session
/// control service.
/// </summary>
internal class ByteTransform
{
    private readonly byte[] sessionBytes;

    public ByteTransform(byte[] sessionBytes)
    {
        this.sessionBytes = sessionBytes;
    }

    protected byte[] SessionBytes => sessionBytes;

    /// <summary>
    /// Puts the module in its session (service 0x10 with the bytes) before its sources start.
    /// </summary>
    public void Apply(Session session)
    {
        session.Buffer.Exchange(new Request(0x10, sessionBytes));
    }
}

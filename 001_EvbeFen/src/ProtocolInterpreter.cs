/// <summary>
/// A diagnostic session change sent to a module: the bytes follow the session control service.
/// </summary>
internal class ProtocolInterpreter
{
    private readonly byte[] sessionBytes;

    public ProtocolInterpreter(byte[] sessionBytes)
    {
        this.sessionBytes = sessionBytes;
    }

    protected byte[] SessionBytes => sessionBytes;
}

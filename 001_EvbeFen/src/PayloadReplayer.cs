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
}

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
}

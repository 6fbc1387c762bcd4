/// <summary>
/// The diagnostic session a module enters before it is logged: the bytes follow the session
/// control service.
/// </summary>
internal class FrameValidator
{
    private readonly byte[] sessionBytes;

    public FrameValidator(byte[] sessionBytes)
    {
        this.sessionBytes = sessionBytes;
    }

    protected byte[] SessionBytes => sessionBytes;
}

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

    /// <summary>
    /// Puts the module in its session (service 0x10 with the bytes) before its readers start.
    /// </summary>
    public void Validate(Message connection)
    {
        connection.Stream.SendAndReceive(new Request(0x10, sessionBytes));
    }
}

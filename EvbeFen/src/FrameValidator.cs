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
    public virtual void Validate(Message connection)
    {
        connection.Stream.SendAndReceive(new Request(0x10, sessionBytes));
    }
}

/// <summary>
/// A FrameValidator given its session bytes as two numbers (the option and TCM sessions enter
/// their module's session with it before they write); not held by the code under this name.
/// </summary>
internal class RangeFrameValidator : FrameValidator
{
    public RangeFrameValidator(byte first, byte second) : base(new[] { first, second })
    {
    }
}

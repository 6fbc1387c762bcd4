/// <summary>
/// Sets the table codec's header tag to 0xB1 with no reply prefix. Decoded values start two bytes
/// into each group response, and only a single read method is permitted.
/// </summary>
internal class DefaultBlockTableCodec : BlockTableCodec
{
    protected override byte HeaderTag
    {
        get { return 0xB1; }
    }

    protected override int PrefixLength
    {
        get { return 0; }
    }

    protected override int BaseOffset
    {
        get { return 2; }
    }

    public override string[] AllowedReadMethods
    {
        get { return _allowedReadMethods; }
    }

    private readonly string[] _allowedReadMethods = new string[] { ErrorMessages.Message37379 };

    public DefaultBlockTableCodec(Message message) : base(message)
    {
    }
}

/// <summary>
/// Uses the same request scheme as its base, but accepts parameters of another read method and
/// frames each read with a full 32-bit address and 16-bit size, big-endian: 0x01234567 with size
/// 300 gives 01 23 45 67 01 2C.
/// </summary>
internal class ExtendedLogSource : BasicLogSource
{
    private readonly string[] names = new string[1] { ParameterNames.NameFor8707 };

    public override string[] LookupNames => names;

    public ExtendedLogSource(Session session)
        : base(session)
    {
    }

    protected override Request BuildFrame(uint address, int size)
    {
        byte[] array = new byte[6];
        array[0] = (byte)(address >> 24);
        array[1] = (byte)(address >> 16);
        array[2] = (byte)(address >> 8);
        array[3] = (byte)address;
        array[4] = (byte)(size >> 8);
        array[5] = (byte)size;
        return new Request(35, array);
    }
}

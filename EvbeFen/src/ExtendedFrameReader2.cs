/*
 * Reads the same grouped requests as its base for a different read method, but sends a wider
 * 7-byte frame.
 */
using EvbeFen.Logging;

internal class ExtendedFrameReader2 : AddressedFrameReader
{
    public override string[] AllowedReadMethods
    {
        get
        {
            return allowedReadMethods;
        }
    }

    private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message8708 };

    public ExtendedFrameReader2(Message connection)
        : base(connection)
    {
    }

    /// <summary>
    /// The frame is byte 36, the 32-bit big-endian address, then a 16-bit big-endian size. Address
    /// 0x00FF1234 with size 2 gives 24 00 FF 12 34 00 02.
    /// </summary>
    protected override Request BuildFrame(uint address, int dataSize)
    {
        byte[] array = new byte[7];
        array[0] = 36;
        array[1] = (byte)(address >> 24);
        array[2] = (byte)(address >> 16);
        array[3] = (byte)(address >> 8);
        array[4] = (byte)address;
        array[5] = (byte)(dataSize >> 8);
        array[6] = (byte)dataSize;
        return new Request(35, array);
    }
}

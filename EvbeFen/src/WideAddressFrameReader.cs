/*
 * Reads the same grouped requests as its base for a different read method, framing the address and
 * size without a leading byte.
 */
using EvbeFen.Logging;

internal class WideAddressFrameReader : AddressedFrameReader
{
    public override string[] AllowedReadMethods
    {
        get
        {
            return allowedReadMethods;
        }
    }

    private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message8707 };

    public WideAddressFrameReader(Message connection)
        : base(connection)
    {
    }

    /// <summary>
    /// The frame is the 32-bit big-endian address, then a 16-bit big-endian size. Address
    /// 0x00FF1234 with size 4 gives 00 FF 12 34 00 04.
    /// </summary>
    protected override Request BuildFrame(uint address, int dataSize)
    {
        byte[] array = new byte[6];
        array[0] = (byte)(address >> 24);
        array[1] = (byte)(address >> 16);
        array[2] = (byte)(address >> 8);
        array[3] = (byte)address;
        array[4] = (byte)(dataSize >> 8);
        array[5] = (byte)dataSize;
        return new Request(35, array);
    }
}

using System;
using System.Linq;
using System.Text;

/// <summary>
/// Wraps a byte array that is mapped at a base address, so every read takes an absolute resource
/// address and subtracts startAddress. Addresses run from startAddress inclusive up to endAddress
/// exclusive.
/// </summary>
class BinaryDataReader
{
    private byte[] buffer;
    private uint startAddress;
    private uint endAddress;
    private static Encoding textEncoding = Encoding.GetEncoding(StringTable.GetString(62167));

    public BinaryDataReader(byte[] data, uint baseAddress) 
    { 
        buffer = data; 
        startAddress = baseAddress;
        // endAddress is one past the last byte. With base 0x1000 and 16 bytes it is 0x1010, so a
        // 4-byte read at 0x100C is the last one allowed.
        endAddress = startAddress + (uint)buffer.Length;
    }

    /// <summary>
    /// Reads big-endian uint (DWORD) value from given address in resource.
    /// </summary>
    /// <exception cref="System.Exception">Throws if address is outside of resource bounds.</exception>
    public uint ReadUInt32(uint address)
    {
        // The check covers both ends of the read, so a value cannot start inside the buffer and
        // run past its end.
        if (address < startAddress || address + 4 > endAddress)
            throw new Exception(String.Format(StringTable.GetString(36035), address));

        uint value = 0;
        uint offset = address - startAddress;
        // Bytes are assembled most significant first. For example, 12 34 56 78 gives 0x12345678.
        value = ((uint)buffer[offset++]) << 24;
        value |= ((uint)buffer[offset++]) << 16;
        value |= ((uint)buffer[offset++]) << 8;
        value |= ((uint)buffer[offset++]);

        return value;
    }

    /// <summary>
    /// <see cref="ReadUInt32(uint)"/>
    /// </summary>
    public int ReadInt32(uint address)
    {
        // The bits are reinterpreted, not range-checked, so 0xFFFFFFFF comes out as -1.
        return (int)this.ReadUInt32(address);
    }

    /// <summary>
    /// Reads big-endian ushort (WORD) from given address in resource.
    /// </summary>
    /// <exception cref="System.Exception">Throws if address is outside of resource bounds.</exception>
    public ushort ReadUInt16(uint address)
    {
        if (address < startAddress || address + 2 > endAddress)
            throw new Exception(String.Format(StringTable.GetString(62303), address));

        ushort value = 0;
        uint offset = address - startAddress;
        // The high byte comes first. For example, 01 02 gives 0x0102, which is 258.
        value = (ushort)(buffer[offset++] << 8);
        value |= buffer[offset++];

        return value;
    }

    /// <summary>
    /// <see cref="ReadUInt16(uint)"/>
    /// </summary>
    public short ReadInt16(uint address)
    {
        return (short)this.ReadUInt16(address);
    }

    /// <summary>
    /// Reads byte from given address in resource.
    /// </summary>
    /// <exception cref="System.Exception">Throws if address is outside of resource bounds.</exception>
    public byte ReadByte(uint address)
    {
        if (address < startAddress || address + 1 > endAddress)
            throw new Exception(String.Format(StringTable.GetString(62326), address));

        uint offset = address - startAddress;
        byte value = buffer[offset];
        
        return value;
    }

    /// <summary>
    /// Reads big-endian float (32bit) from given address in resource.
    /// </summary>
    /// <exception cref="System.Exception">Throws if address is outside of resource bounds.</exception>
    public float ReadSingle(uint address)
    {
        if (address < startAddress || address + 4 > endAddress)
            throw new Exception(String.Format(StringTable.GetString(62389), address));

        // The bytes are copied in reverse order because BitConverter uses the machine's byte
        // order. The stored value is big-endian, and this reversal assumes a little-endian host.
        uint offset = address - startAddress;
        byte[] bytes = new byte[4];
        bytes[0] = buffer[offset + 3];
        bytes[1] = buffer[offset + 2];
        bytes[2] = buffer[offset + 1];
        bytes[3] = buffer[offset];
        float value = BitConverter.ToSingle(bytes, 0);

        return value;
    }

    /// <summary>
    /// Retrieves string which starts at given address from resource, until '00' character is reached.
    /// </summary>
    /// <exception cref="System.Exception">Throws if address is outside of resource bounds.</exception>
    public string ReadString(uint address)
    {
        // Only the start address is checked. The string runs to the first zero byte at or after
        // it.
        if (address < startAddress || address >= endAddress)
            throw new Exception(String.Format(StringTable.GetString(62446), address));

        uint start = address - startAddress;
        uint end;

        // The scan stops at the zero terminator, and that byte is not part of the result. A zero
        // at the start address gives an empty string.
        for (end = start; buffer[end] != 0; end++) { }

        uint length = end - start;
        string text = textEncoding.GetString(buffer, (int)start, (int)length);

        return text;
    }

    /// <summary>
    /// Reads address stored at given location (that is why pointer), and then returns string from that address.
    /// So, instead of only returning string, this method can be said to return "string pointer" or "string reference".
    /// </summary>
    /// <param name="address">Address in resource from which to read address of desired string.</param>
    /// <param name="allowNull">
    /// Should be set to true if there is possibility for address to have default value of '00000000'. 
    /// If value is not found - null is returned in that case.
    /// </param>
    public string ReadStringAt(uint address, bool allowNull = false)
    {
        uint target = ReadUInt32(address);

        // A stored address of zero means there is no string. It only becomes null when the caller
        // passes allowNull, and otherwise it is an error.
        if (target == 0)
        {
            if (!allowNull)
                throw new Exception(String.Format(StringTable.GetString(62098), address));
            else
                return null;
        }
        else
            return ReadString(target);
    }

    /// <summary>
    /// The returned reader addresses the decompressed bytes starting at baseAddress plus 4. That is
    /// where the size field sits in the packed data.
    /// </summary>
    public static BinaryDataReader FromLzmaCompressed(byte[] data, uint baseAddress)
    {
        /*
         * First 8 bytes of stream are a header:
         * 4 bytes which are skipped, followed by 4 bytes holding the size of the decompressed
         * content (big-endian). The LZMA compressed content follows.
         */
        System.IO.MemoryStream input = new System.IO.MemoryStream(data);
        System.IO.MemoryStream output = new System.IO.MemoryStream();

        // skip first 4 bytes of header
        input.Seek(4, System.IO.SeekOrigin.Current);
        // The base is moved past the skipped prefix to match the address the header was read from.
        baseAddress += 4;

        // byte[] array which will hold size of decompressed content
        byte[] sizeBytes = new byte[4];

        // The size is read big-endian. For example, 00 01 00 00 means 65536 decompressed bytes,
        // which are passed to the decoder as outSize.
        input.Read(sizeBytes, 0, sizeBytes.Length);
        uint outSize = (uint)sizeBytes[0] << 24;
        outSize |= (uint)sizeBytes[1] << 16;
        outSize |= (uint)sizeBytes[2] << 8;
        outSize |= sizeBytes[3];

        // This is the stream length minus the 4-byte size field. It is handed to Code as the
        // compressed size.
        uint inSize = (uint)(data.Length - sizeBytes.Length);
      
        /*
         * The stream carries no LZMA decoder properties, so standard LZMA properties are set manually.
         */
        byte[] properties = new byte[] { 0x5d, 0x00, 0x00, 0x01, 0x00 };
        SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();

        // The properties must be set before Code is called, because the decoder needs the
        // dictionary and literal settings to start.
        decoder.SetDecoderProperties(properties);
        decoder.Code(input, output, inSize, outSize, null);

        /*
         * Taking decompressed data from Decoder, and initializing new reader with that data.
         */
        byte[] decompressed = output.ToArray();

        BinaryDataReader reader = new BinaryDataReader(decompressed, baseAddress);
        return reader;
    }

    /// <summary>
    /// Creates reader instance from given byte array, skipping the first 4 bytes of it.
    /// </summary>
    public static BinaryDataReader FromPrefixed(byte[] data, uint baseAddress)
    {
        // The first 4 bytes are dropped, but baseAddress is used as given, unlike the LZMA path.
        // Input shorter than 4 bytes makes the length negative and fails here.
        byte[] content = new byte[data.Length - 4];
        Array.Copy(data, 4, content, 0, content.Length);
        BinaryDataReader reader = new BinaryDataReader(content, baseAddress);

        return reader;
    }
}

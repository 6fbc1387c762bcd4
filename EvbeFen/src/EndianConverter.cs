/*
 * Converts integers, floats, doubles, half-precision values, dates stored as day counts, strings
 * and packed BCD to and from raw bytes in a chosen byte order. Most conversions come in a
 * byte[]-plus-offset form and a Span form, and the array forms for half, date, string and BCD
 * simply pass AsSpan(offset) to their Span versions. Integer methods store one byte per 8-bit
 * shift. The plain UInt32 and Int32 writers and the plain UInt32 readers handle three bytes, while
 * the Alt variants and the Int32 readers handle four. Float and double values go through
 * BitConverter in host order and are reversed only when HostEndian differs from the requested
 * order. The only shared state is two read-only fields, so calls need no particular order.
 */
using System;
using System.Text;
using EvbeFen;

internal static class EndianConverter
{
    /// <summary>
    /// Holds 10^0 through 10^8 and is indexed by digit position in WriteBcdSpan. Because it has
    /// nine entries, a digit count above 9 indexes past its end and throws.
    /// </summary>
    private static readonly int[] PowersOfTen = new int[] { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000 };

    /// <summary>
    /// Day zero for dates stored as a double count of days, so 1.5 stands for noon on 31 December
    /// 1899.
    /// </summary>
    private static readonly DateTime OleBaseDate = new DateTime(1899, 12, 30);

    private static Endian HostEndian
    {
        get { return BitConverter.IsLittleEndian ? Endian.Little : Endian.Big; }
    }

    /// <summary>
    /// Builds a new two-byte array. Each cast to byte keeps the low 8 bits, so 0x1234 gives 34 12
    /// for Little and 12 34 for Big. An Endian value that is neither of these leaves both bytes
    /// zero.
    /// </summary>
    public static byte[] UInt16ToBytes(ushort value, Endian endian)
    {
        byte[] bytes = new byte[2];
        if (endian == Endian.Little)
        {
            bytes[0] = (byte)value;
            bytes[1] = (byte)(value >> 8);
        }
        else if (endian == Endian.Big)
        {
            bytes[0] = (byte)(value >> 8);
            bytes[1] = (byte)value;
        }
        return bytes;
    }

    /// <summary>
    /// Uses the same pattern over four bytes: 0x11223344 becomes 44 33 22 11 for Little or 11 22 33
    /// 44 for Big.
    /// </summary>
    public static byte[] UInt32ToBytes(uint value, Endian endian)
    {
        byte[] bytes = new byte[4];
        if (endian == Endian.Little)
        {
            bytes[0] = (byte)value;
            bytes[1] = (byte)(value >> 8);
            bytes[2] = (byte)(value >> 16);
            bytes[3] = (byte)(value >> 24);
        }
        else if (endian == Endian.Big)
        {
            bytes[0] = (byte)(value >> 24);
            bytes[1] = (byte)(value >> 16);
            bytes[2] = (byte)(value >> 8);
            bytes[3] = (byte)value;
        }
        return bytes;
    }

    /// <summary>
    /// Shifting a short sign-extends it, but each cast keeps only the low 8 bits, so -2 becomes FE
    /// FF for Little and FF FE for Big.
    /// </summary>
    public static byte[] Int16ToBytes(short value, Endian endian)
    {
        byte[] bytes = new byte[2];
        if (endian == Endian.Little)
        {
            bytes[0] = (byte)value;
            bytes[1] = (byte)(value >> 8);
        }
        else if (endian == Endian.Big)
        {
            bytes[0] = (byte)(value >> 8);
            bytes[1] = (byte)value;
        }
        return bytes;
    }

    /// <summary>
    /// Produces four two's-complement bytes, so -1 gives FF FF FF FF in either order.
    /// </summary>
    public static byte[] Int32ToBytes(int value, Endian endian)
    {
        byte[] bytes = new byte[4];
        if (endian == Endian.Little)
        {
            bytes[0] = (byte)value;
            bytes[1] = (byte)(value >> 8);
            bytes[2] = (byte)(value >> 16);
            bytes[3] = (byte)(value >> 24);
        }
        else if (endian == Endian.Big)
        {
            bytes[0] = (byte)(value >> 24);
            bytes[1] = (byte)(value >> 16);
            bytes[2] = (byte)(value >> 8);
            bytes[3] = (byte)value;
        }
        return bytes;
    }

    /// <summary>
    /// Takes the host-order IEEE 754 bytes from BitConverter and reverses them when the host order
    /// differs, so 1.0f in Big order is 3F 80 00 00.
    /// </summary>
    public static byte[] SingleToBytes(float value, Endian endian)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        return bytes;
    }

    /// <summary>
    /// Writes into an existing array at offset instead of allocating. The array must have two bytes
    /// from offset, or the indexer throws.
    /// </summary>
    public static void WriteUInt16(ushort value, Endian endian, byte[] buffer, int offset = 0)
    {
        if (endian == Endian.Little)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
        }
        else if (endian == Endian.Big)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }
    }

    /// <summary>
    /// Span form of WriteUInt16 that writes buffer[0] and buffer[1]. WriteHalfSpan uses it to store
    /// its 16-bit result.
    /// </summary>
    public static void WriteUInt16Span(ushort value, Endian endian, Span<byte> buffer)
    {
        if (endian == Endian.Little)
        {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
        }
        else if (endian == Endian.Big)
        {
            buffer[0] = (byte)(value >> 8);
            buffer[1] = (byte)value;
        }
    }

    /// <summary>
    /// Writes only the low 24 bits as three bytes, so bits 24 to 31 of value are dropped:
    /// 0x00ABCDEF gives EF CD AB for Little. WriteUInt32Alt writes all four bytes.
    /// </summary>
    public static void WriteUInt32(uint value, Endian endian, byte[] buffer, int offset = 0)
    {
        if (endian == Endian.Little)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
        }
        else if (endian == Endian.Big)
        {
            buffer[offset] = (byte)(value >> 16);
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)value;
        }
    }

    /// <summary>
    /// Three-byte Span counterpart of WriteUInt32 that fills buffer[0] to buffer[2].
    /// </summary>
    public static void WriteUInt32Span(uint value, Endian endian, Span<byte> buffer)
    {
        if (endian == Endian.Little)
        {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)(value >> 16);
        }
        else if (endian == Endian.Big)
        {
            buffer[0] = (byte)(value >> 16);
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)value;
        }
    }

    /// <summary>
    /// Stores all four bytes at offset, so offset + 3 must lie within the array.
    /// </summary>
    public static void WriteUInt32Alt(uint value, Endian endian, byte[] buffer, int offset = 0)
    {
        if (endian == Endian.Little)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
        }
        else if (endian == Endian.Big)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }

    /// <summary>
    /// Four-byte Span store with the same layout that UInt32ToBytes produces.
    /// </summary>
    public static void WriteUInt32SpanAlt(uint value, Endian endian, Span<byte> buffer)
    {
        if (endian == Endian.Little)
        {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)(value >> 16);
            buffer[3] = (byte)(value >> 24);
        }
        else if (endian == Endian.Big)
        {
            buffer[0] = (byte)(value >> 24);
            buffer[1] = (byte)(value >> 16);
            buffer[2] = (byte)(value >> 8);
            buffer[3] = (byte)value;
        }
    }

    /// <summary>
    /// Stores a short in place as two bytes; the shifts act on the sign-extended value, but each
    /// cast keeps only 8 bits.
    /// </summary>
    public static void WriteInt16(short value, Endian endian, byte[] buffer, int offset = 0)
    {
        if (endian == Endian.Little)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
        }
        else if (endian == Endian.Big)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }
    }

    public static void WriteInt16Span(short value, Endian endian, Span<byte> buffer)
    {
        if (endian == Endian.Little)
        {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
        }
        else if (endian == Endian.Big)
        {
            buffer[0] = (byte)(value >> 8);
            buffer[1] = (byte)value;
        }
    }

    /// <summary>
    /// Stores only the low 24 bits of a signed value as three bytes, so -1 writes FF FF FF and
    /// nothing above bit 23 is kept.
    /// </summary>
    public static void WriteInt32(int value, Endian endian, byte[] buffer, int offset = 0)
    {
        if (endian == Endian.Little)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
        }
        else if (endian == Endian.Big)
        {
            buffer[offset] = (byte)(value >> 16);
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)value;
        }
    }

    /// <summary>
    /// Span form of WriteInt32, which also writes three bytes.
    /// </summary>
    public static void WriteInt32Span(int value, Endian endian, Span<byte> buffer)
    {
        if (endian == Endian.Little)
        {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)(value >> 16);
        }
        else if (endian == Endian.Big)
        {
            buffer[0] = (byte)(value >> 16);
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)value;
        }
    }

    /// <summary>
    /// Writes all 32 bits, the same four-byte layout that ReadInt32 reads.
    /// </summary>
    public static void WriteInt32Alt(int value, Endian endian, byte[] buffer, int offset = 0)
    {
        if (endian == Endian.Little)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
        }
        else if (endian == Endian.Big)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }

    public static void WriteInt32SpanAlt(int value, Endian endian, Span<byte> buffer)
    {
        if (endian == Endian.Little)
        {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)(value >> 16);
            buffer[3] = (byte)(value >> 24);
        }
        else if (endian == Endian.Big)
        {
            buffer[0] = (byte)(value >> 24);
            buffer[1] = (byte)(value >> 16);
            buffer[2] = (byte)(value >> 8);
            buffer[3] = (byte)value;
        }
    }

    /// <summary>
    /// Converts through BitConverter, then copies the four bytes one at a time into the caller's
    /// array starting at offset.
    /// </summary>
    public static void WriteSingle(float value, Endian endian, byte[] buffer, int offset = 0)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        for (int i = 0; i < 4; i++)
        {
            buffer[offset + i] = bytes[i];
        }
    }

    public static void WriteSingleSpan(float value, Endian endian, Span<byte> buffer)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        for (int i = 0; i < 4; i++)
        {
            buffer[i] = bytes[i];
        }
    }

    /// <summary>
    /// Same approach as WriteSingle with the eight bytes of a double.
    /// </summary>
    public static void WriteDouble(double value, Endian endian, byte[] buffer, int offset = 0)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        for (int i = 0; i < 8; i++)
        {
            buffer[offset + i] = bytes[i];
        }
    }

    public static void WriteDoubleSpan(double value, Endian endian, Span<byte> buffer)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        for (int i = 0; i < 8; i++)
        {
            buffer[i] = bytes[i];
        }
    }

    /// <summary>
    /// Wraps the array in a span that starts at offset; AsSpan throws if offset is past the end of
    /// the array.
    /// </summary>
    public static void WriteHalf(float value, Endian endian, byte[] buffer, int offset = 0)
    {
        WriteHalfSpan(value, endian, buffer.AsSpan(offset));
    }

    /// <summary>
    /// Narrows a float to a 16-bit half (1 sign, 5 exponent and 10 mantissa bits) by rebasing the
    /// exponent from bias 127 to bias 15, then stores it through WriteUInt16Span. For 1.0f the bits
    /// are 0x3F800000: exponent 127 rebases to 15, the mantissa is 0, and 0x3C00 is written.
    /// </summary>
    public static void WriteHalfSpan(float value, Endian endian, Span<byte> buffer)
    {
        // Reinterprets the float's bits as a uint. Both conversions use host order, so this round
        // trip keeps the numeric bit pattern.
        uint bits = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
        uint sign = (bits & 0x80000000u) >> 31;
        uint exponent = (bits & 0x7F800000u) >> 23;
        uint mantissa = bits & 0x007FFFFFu;
        uint halfExponent;
        uint halfMantissa;
        uint half;

        // A float exponent of zero covers both zero and float subnormals, and both are written as
        // a zero that keeps the original sign, so -0.0f becomes 0x8000.
        if (exponent == 0u)
        {
            halfExponent = 0u;
            halfMantissa = 0u;
            half = (sign << 15) + (halfExponent << 10) + halfMantissa;
            WriteUInt16Span((ushort)half, endian, buffer);
            return;
        }

        // Subtracting 127 and adding 15 rebases the exponent, which amounts to subtracting 112.
        int unbiased = (int)exponent - 127 + 15;
        // Handles values too large for a half, including float infinity and NaN, whose exponent
        // 255 rebases to 143. These are written with exponent 31 and mantissa 1023, which is
        // 0x7FFF for a positive value.
        if (unbiased > 31)
        {
            halfExponent = 31u;
            halfMantissa = 1023u;
            half = (sign << 15) + (halfExponent << 10) + halfMantissa;
            WriteUInt16Span((ushort)half, endian, buffer);
            return;
        }
        // A rebased exponent under -10 means a magnitude below 2^-25, which is written as a signed
        // zero.
        if (unbiased < -10)
        {
            halfExponent = 0u;
            halfMantissa = 0u;
            half = (sign << 15) + (halfExponent << 10) + halfMantissa;
            WriteUInt16Span((ushort)half, endian, buffer);
            return;
        }
        // A rebased exponent from -10 to 0 gives a half subnormal. The implicit leading 1
        // (0x00800000) is restored and the mantissa is shifted right by 13 - unbiased, which
        // leaves one extra low bit for the next line to round away. For 2^-15, exponent 112 gives
        // unbiased 0; 0x800000 >> 13 is 0x400, and (0x400 + 1) >> 1 is 0x200, which is the
        // subnormal 512 × 2^-24.
        if (unbiased <= 0)
        {
            halfExponent = 0u;
            halfMantissa = (mantissa | 0x00800000u) >> (13 - unbiased);
            // Adding 1 before dropping the extra bit rounds halves up instead of truncating.
            halfMantissa = (halfMantissa + 1u) >> 1;
            half = (sign << 15) + (halfExponent << 10) + halfMantissa;
            WriteUInt16Span((ushort)half, endian, buffer);
            return;
        }

        // In the normal range, the 23 mantissa bits are shifted down by 12 to keep 11, and the +1
        // and >> 1 round them to 10. A rounding carry to 0x400 flows into the exponent through the
        // addition below. For the largest float below 2.0, mantissa 0x7FFFFF gives 0x7FF, then
        // 0x400, and 0x3C00 + 0x400 = 0x4000, which is 2.0.
        halfExponent = (uint)unbiased;
        halfMantissa = mantissa >> 12;
        halfMantissa = (halfMantissa + 1u) >> 1;
        half = (sign << 15) + (halfExponent << 10) + halfMantissa;
        // Detects a rounding carry that has run out of the exponent field into bit 15, or past it
        // for a negative value. In that case the result is replaced with the exponent-31,
        // mantissa-1023 pattern also used for overflow.
        if ((half & 0x8000u) != sign << 15)
        {
            halfExponent = 31u;
            halfMantissa = 1023u;
            half = (sign << 15) + (halfExponent << 10) + halfMantissa;
        }
        WriteUInt16Span((ushort)half, endian, buffer);
    }

    /// <summary>
    /// Array form. Like WriteHalf, it passes a span from offset to the end, and WriteDoubleSpan
    /// needs eight bytes of that span.
    /// </summary>
    public static void WriteDateTime(DateTime value, Endian endian, byte[] buffer, int offset = 0)
    {
        WriteDateTimeSpan(value, endian, buffer.AsSpan(offset));
    }

    /// <summary>
    /// Stores the date as fractional days since OleBaseDate, written as a double in the requested
    /// order. DateTime subtraction ignores Kind, so local and UTC values with the same clock
    /// reading are stored alike. Dates before the base give negative counts: 29 December 1899 is
    /// stored as -1.0.
    /// </summary>
    public static void WriteDateTimeSpan(DateTime value, Endian endian, Span<byte> buffer)
    {
        TimeSpan elapsed = value - OleBaseDate;
        WriteDoubleSpan(elapsed.TotalDays, endian, buffer);
    }

    public static void WriteString(string value, int maxLength, byte[] buffer, int offset = 0)
    {
        WriteStringSpan(value, maxLength, buffer.AsSpan(offset));
    }

    /// <summary>
    /// Writes a length byte followed by that many ASCII bytes, cut off at maxLength, so the buffer
    /// needs 1 + written length bytes. maxLength must lie between -1 and 255 so that the length
    /// fits in one byte, and -1 stands for 255. For "HELLO" with maxLength 3 the output is 03 48 45
    /// 4C.
    /// </summary>
    public static void WriteStringSpan(string value, int maxLength, Span<byte> buffer)
    {
        if (maxLength < -1 || maxLength > 255)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(4715));
        }
        if (maxLength == -1)
        {
            maxLength = 255;
        }
        // Encoding.ASCII replaces characters outside 0 to 127 with '?', and it throws
        // ArgumentNullException for a null string.
        byte[] bytes = Encoding.ASCII.GetBytes(value);
        // This cast cannot overflow, because Min caps the value at maxLength, which is at most 255
        // by this point.
        byte length = (byte)Math.Min(bytes.Length, maxLength);
        buffer[0] = length;
        for (int i = 0; i < length; i++)
        {
            buffer[1 + i] = bytes[i];
        }
    }

    public static void WriteBcd(int value, int digits, byte[] buffer, int offset = 0)
    {
        WriteBcdSpan(value, digits, buffer.AsSpan(offset));
    }

    /// <summary>
    /// Packs value as BCD, two decimal digits per byte with the more significant digit in the high
    /// nibble, starting from the most significant of the requested digits. Digits above the count
    /// are ignored: 12345 with 4 digits gives 0x23 0x45. An odd count leaves the low nibble of the
    /// last byte zero, so 123 with 3 digits gives 0x12 0x30. A count of 0 writes nothing.
    /// </summary>
    public static void WriteBcdSpan(int value, int digits, Span<byte> buffer)
    {
        int index = 0;
        while (digits != 0)
        {
            // Integer division by 10^(digits-1) followed by % 10 picks out one decimal digit; for
            // 1234 with 4 digits, 1234 / 1000 % 10 is 1.
            int digit = value / PowersOfTen[digits - 1] % 10;
            buffer[index] = (byte)(digit << 4);
            digits--;
            // The second digit of a pair goes into the low nibble only if digits remain.
            if (digits != 0)
            {
                digit = value / PowersOfTen[digits - 1] % 10;
                buffer[index] |= (byte)digit;
                digits--;
            }
            index++;
        }
    }

    /// <summary>
    /// Combines two bytes read from offset; 34 12 in Little order gives 0x1234. An Endian value
    /// other than Little or Big returns 0.
    /// </summary>
    public static ushort ReadUInt16(byte[] buffer, Endian endian, int offset = 0)
    {
        ushort result = 0;
        if (endian == Endian.Little)
        {
            result = buffer[offset++];
            result |= (ushort)(buffer[offset++] << 8);
        }
        else if (endian == Endian.Big)
        {
            result = (ushort)(buffer[offset++] << 8);
            result |= buffer[offset++];
        }
        return result;
    }

    /// <summary>
    /// Span form of ReadUInt16, which always starts at buffer[0].
    /// </summary>
    public static ushort ReadUInt16Span(ReadOnlySpan<byte> buffer, Endian endian)
    {
        ushort result = 0;
        int index = 0;
        if (endian == Endian.Little)
        {
            result = buffer[index++];
            result |= (ushort)(buffer[index++] << 8);
        }
        else if (endian == Endian.Big)
        {
            result = (ushort)(buffer[index++] << 8);
            result |= buffer[index++];
        }
        return result;
    }

    /// <summary>
    /// Reads three bytes into the low 24 bits, so the result ranges from 0 to 0xFFFFFF; EF CD AB in
    /// Little order gives 0x00ABCDEF. ReadUInt32Alt reads four bytes.
    /// </summary>
    public static uint ReadUInt32(byte[] buffer, Endian endian, int offset = 0)
    {
        uint result = 0u;
        if (endian == Endian.Little)
        {
            result = buffer[offset++];
            result |= (uint)buffer[offset++] << 8;
            result |= (uint)buffer[offset++] << 16;
        }
        else if (endian == Endian.Big)
        {
            result = (uint)buffer[offset++] << 16;
            result |= (uint)buffer[offset++] << 8;
            result |= buffer[offset++];
        }
        return result;
    }

    /// <summary>
    /// Three-byte Span counterpart of ReadUInt32.
    /// </summary>
    public static uint ReadUInt32Span(ReadOnlySpan<byte> buffer, Endian endian)
    {
        uint result = 0u;
        int index = 0;
        if (endian == Endian.Little)
        {
            result = buffer[index++];
            result |= (uint)buffer[index++] << 8;
            result |= (uint)buffer[index++] << 16;
        }
        else if (endian == Endian.Big)
        {
            result = (uint)buffer[index++] << 16;
            result |= (uint)buffer[index++] << 8;
            result |= buffer[index++];
        }
        return result;
    }

    /// <summary>
    /// Reads all four bytes, so the full range of uint can come back.
    /// </summary>
    public static uint ReadUInt32Alt(byte[] buffer, Endian endian, int offset = 0)
    {
        uint result = 0u;
        if (endian == Endian.Little)
        {
            result = buffer[offset++];
            result |= (uint)buffer[offset++] << 8;
            result |= (uint)buffer[offset++] << 16;
            result |= (uint)buffer[offset++] << 24;
        }
        else if (endian == Endian.Big)
        {
            result = (uint)buffer[offset++] << 24;
            result |= (uint)buffer[offset++] << 16;
            result |= (uint)buffer[offset++] << 8;
            result |= buffer[offset++];
        }
        return result;
    }

    public static uint ReadUInt32SpanAlt(ReadOnlySpan<byte> buffer, Endian endian)
    {
        uint result = 0u;
        int index = 0;
        if (endian == Endian.Little)
        {
            result = buffer[index++];
            result |= (uint)buffer[index++] << 8;
            result |= (uint)buffer[index++] << 16;
            result |= (uint)buffer[index++] << 24;
        }
        else if (endian == Endian.Big)
        {
            result = (uint)buffer[index++] << 24;
            result |= (uint)buffer[index++] << 16;
            result |= (uint)buffer[index++] << 8;
            result |= buffer[index++];
        }
        return result;
    }

    /// <summary>
    /// The first byte converts to short implicitly. Casting byte &lt;&lt; 8 to short wraps into the
    /// sign bit, so FF FE in Big order or FE FF in Little order gives -2.
    /// </summary>
    public static short ReadInt16(byte[] buffer, Endian endian, int offset = 0)
    {
        short result = 0;
        if (endian == Endian.Little)
        {
            result = buffer[offset++];
            result |= (short)(buffer[offset++] << 8);
        }
        else if (endian == Endian.Big)
        {
            result = (short)(buffer[offset++] << 8);
            result |= buffer[offset++];
        }
        return result;
    }

    public static short ReadInt16Span(ReadOnlySpan<byte> buffer, Endian endian)
    {
        short result = 0;
        int index = 0;
        if (endian == Endian.Little)
        {
            result = buffer[index++];
            result |= (short)(buffer[index++] << 8);
        }
        else if (endian == Endian.Big)
        {
            result = (short)(buffer[index++] << 8);
            result |= buffer[index++];
        }
        return result;
    }

    /// <summary>
    /// Reads four bytes. The byte shifted by 24 lands in the sign bit, so FF FF FF FE in Big order
    /// gives -2.
    /// </summary>
    public static int ReadInt32(byte[] buffer, Endian endian, int offset = 0)
    {
        int result = 0;
        if (endian == Endian.Little)
        {
            result = buffer[offset++];
            result |= buffer[offset++] << 8;
            result |= buffer[offset++] << 16;
            result |= buffer[offset++] << 24;
        }
        else if (endian == Endian.Big)
        {
            result = buffer[offset++] << 24;
            result |= buffer[offset++] << 16;
            result |= buffer[offset++] << 8;
            result |= buffer[offset++];
        }
        return result;
    }

    public static int ReadInt32Span(ReadOnlySpan<byte> buffer, Endian endian)
    {
        int result = 0;
        int index = 0;
        if (endian == Endian.Little)
        {
            result = buffer[index++];
            result |= buffer[index++] << 8;
            result |= buffer[index++] << 16;
            result |= buffer[index++] << 24;
        }
        else if (endian == Endian.Big)
        {
            result = buffer[index++] << 24;
            result |= buffer[index++] << 16;
            result |= buffer[index++] << 8;
            result |= buffer[index++];
        }
        return result;
    }

    /// <summary>
    /// Takes four bytes from offset through ArrayExtensions.Slice, reverses them if the host order
    /// differs, then reinterprets them with BitConverter.
    /// </summary>
    public static float ReadSingle(byte[] buffer, Endian endian, int offset = 0)
    {
        byte[] bytes = ArrayExtensions.Slice(buffer, offset, 4);
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        return BitConverter.ToSingle(bytes, 0);
    }

    /// <summary>
    /// Copies only the span's first 4 bytes, so a longer span is read the same in either byte order.
    /// </summary>
    public static float ReadSingleSpan(ReadOnlySpan<byte> buffer, Endian endian)
    {
        byte[] bytes = buffer.Slice(0, 4).ToArray();
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        return BitConverter.ToSingle(bytes, 0);
    }

    /// <summary>
    /// Same as ReadSingle with eight bytes for a double.
    /// </summary>
    public static double ReadDouble(byte[] buffer, Endian endian, int offset = 0)
    {
        byte[] bytes = ArrayExtensions.Slice(buffer, offset, 8);
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        return BitConverter.ToDouble(bytes, 0);
    }

    /// <summary>
    /// As in ReadSingleSpan, only the span's first 8 bytes are copied.
    /// </summary>
    public static double ReadDoubleSpan(ReadOnlySpan<byte> buffer, Endian endian)
    {
        byte[] bytes = buffer.Slice(0, 8).ToArray();
        if (HostEndian != endian)
        {
            Array.Reverse(bytes);
        }
        return BitConverter.ToDouble(bytes, 0);
    }

    /// <summary>
    /// Passes a span from offset to the end, and ReadHalfSpan reads its first two bytes.
    /// </summary>
    public static float ReadHalf(byte[] buffer, Endian endian, int offset = 0)
    {
        return ReadHalfSpan(buffer.AsSpan(offset), endian);
    }

    /// <summary>
    /// Widens a half to a float in three cases: a signed zero, a normal value whose exponent is
    /// rebased from bias 15 to 127 and whose 10 mantissa bits move up 13 places, and a half
    /// subnormal, which is normalized first. 0x3C00 has exponent 15, which becomes 127, and
    /// mantissa 0, giving 1.0f.
    /// </summary>
    public static float ReadHalfSpan(ReadOnlySpan<byte> buffer, Endian endian)
    {
        ushort half = ReadUInt16Span(buffer, endian);
        uint sign = (half & 0x8000u) >> 15;
        uint exponent = (half & 0x7C00u) >> 10;
        uint mantissa = (uint)(half & 0x3FF);
        uint floatExponent;
        uint floatMantissa;
        uint bits;

        if (exponent == 0u && mantissa == 0u)
        {
            floatExponent = 0u;
            floatMantissa = 0u;
        }
        else if (exponent != 0u)
        {
            floatExponent = exponent - 15u + 127u;
            floatMantissa = mantissa << 13;
        }
        else
        {
            // For a subnormal, the mantissa is shifted left until the implicit-bit position 0x400
            // is set, counting the shifts, and the exponent becomes 112 - shift. Mantissa 0x200
            // needs one shift, so shift is 0, the stored mantissa is 0 and exponent 112 gives
            // 2^-15. Mantissa 1 needs ten shifts, so shift is 9 and exponent 103 gives 2^-24.
            int shift = -1;
            uint normalized = mantissa;
            do
            {
                shift++;
                normalized <<= 1;
            }
            while ((normalized & 0x400u) == 0u);
            floatMantissa = (normalized & 0x3FFu) << 13;
            floatExponent = (uint)(112 - shift);
        }

        // Assembles the IEEE 754 single-precision bits and reinterprets them through a byte round
        // trip in host order.
        bits = (sign << 31) | (floatExponent << 23) | floatMantissa;
        return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
    }

    /// <summary>
    /// Slices exactly eight bytes, so fewer than eight bytes from offset throws before any
    /// decoding.
    /// </summary>
    public static DateTime ReadDateTime(byte[] buffer, Endian endian, int offset = 0)
    {
        return ReadDateTimeSpan(buffer.AsSpan(offset, 8), endian);
    }

    /// <summary>
    /// Reverses WriteDateTimeSpan by adding the double day count to OleBaseDate. NaN and infinity
    /// are rejected with an ArgumentException, and finite counts outside the range of DateTime make
    /// AddDays throw. The result has Kind Unspecified.
    /// </summary>
    public static DateTime ReadDateTimeSpan(ReadOnlySpan<byte> buffer, Endian endian)
    {
        double days = ReadDoubleSpan(buffer, endian);
        if (double.IsNaN(days) || double.IsInfinity(days))
        {
            throw new ArgumentException(ResourceText.GetString(4697), ResourceText.GetString(4683));
        }
        return OleBaseDate.AddDays(days);
    }

    public static string ReadPrefixedString(byte[] buffer, int offset = 0)
    {
        return ReadPrefixedStringSpan(buffer.AsSpan(offset));
    }

    /// <summary>
    /// The first byte gives the number of ASCII bytes that follow, and a count larger than the rest
    /// of the span makes Slice throw. 03 41 42 43 yields "ABC".
    /// </summary>
    public static string ReadPrefixedStringSpan(ReadOnlySpan<byte> buffer)
    {
        byte length = buffer[0];
        return Encoding.ASCII.GetString(buffer.Slice(1, length));
    }

    public static string ReadNullTerminatedString(byte[] buffer, Encoding encoding, int offset = 0)
    {
        return ReadNullTerminatedStringSpan(buffer.AsSpan(offset), encoding);
    }

    /// <summary>
    /// Decodes up to, but not including, the first zero byte and throws if there is none. The
    /// search looks for a single zero byte whatever the encoding.
    /// </summary>
    public static string ReadNullTerminatedStringSpan(ReadOnlySpan<byte> buffer, Encoding encoding)
    {
        int terminator = buffer.IndexOf((byte)0);
        if (terminator == -1)
        {
            throw new ArgumentException(ResourceText.GetString(4686));
        }
        return encoding.GetString(buffer.Slice(0, terminator));
    }

    public static string ReadFixedString(byte[] buffer, Encoding encoding, int offset = 0)
    {
        return ReadFixedStringSpan(buffer.AsSpan(offset), encoding);
    }

    /// <summary>
    /// Reads a fixed-width field: the whole span, cut at the first zero byte if there is one, so a
    /// field padded with zeros decodes without its padding.
    /// </summary>
    public static string ReadFixedStringSpan(ReadOnlySpan<byte> buffer, Encoding encoding)
    {
        int length = buffer.Length;
        int terminator = buffer.IndexOf((byte)0);
        if (terminator != -1)
        {
            length = terminator;
        }
        return encoding.GetString(buffer.Slice(0, length));
    }

    public static int ReadBcd(byte[] buffer, int digits, int offset = 0)
    {
        return ReadBcdSpan(buffer.AsSpan(offset), digits);
    }

    /// <summary>
    /// Unpacks BCD high nibble first, building result = result * 10 + digit. The count is limited
    /// to 1–9 so that the largest value, 999,999,999, fits in an int, and the buffer must hold at
    /// least that many nibbles. 0x12 0x34 with 3 digits returns 123 after the high nibble of the
    /// second byte.
    /// </summary>
    public static int ReadBcdSpan(ReadOnlySpan<byte> buffer, int digits)
    {
        if (digits <= 0 || digits > 9)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(4634));
        }
        // Each byte holds two digits, so 2 bytes cover at most 4 digits.
        if (buffer.Length * 2 < digits)
        {
            throw new ArgumentException(ResourceText.GetString(4628));
        }

        int result = 0;
        int index = 0;
        int count = 0;
        while (count < digits)
        {
            // Nibble values from 10 to 15 are not decimal digits and throw.
            int digit = buffer[index] >> 4;
            if (digit > 9)
            {
                throw new ArgumentException(ResourceText.GetString(5102), ResourceText.GetString(5078));
            }
            result *= 10;
            result += digit;
            count++;
            // An odd count ends here, so the low nibble of the last byte is never read.
            if (count == digits)
            {
                return result;
            }

            digit = buffer[index] & 15;
            if (digit > 9)
            {
                throw new ArgumentException(ResourceText.GetString(5102), ResourceText.GetString(5078));
            }
            result *= 10;
            result += digit;
            count++;
            // The byte index advances only after both nibbles of the byte have been read.
            index++;
        }
        return result;
    }

    /// <summary>
    /// Returns true when the given bit of value is set. C# masks a uint shift count to its low 5
    /// bits, so bit 32 tests bit 0.
    /// </summary>
    public static bool TestBit(uint value, int bit)
    {
        return (value & (1u << bit)) != 0u;
    }
}

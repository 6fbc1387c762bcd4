/*
 * Converts numbers, dates and strings to and from bytes in a byte order chosen by the caller,
 * whatever the host's own order is. Integer readers and writers shift each byte in or out by hand.
 * Float and double go through BitConverter, and their bytes are reversed when the host order
 * differs from the requested one. Half floats, day-count dates, length-prefixed and
 * zero-terminated strings and packed BCD are built on these primitives, and each array-plus-offset
 * overload either forwards to or mirrors a Span overload. The only shared state is the read-only
 * PowersOfTen table used by WriteBcd, and only the Little and Big endian values cause anything to
 * be written or read.
 */
using System;
using System.Text;

internal static class EndianBitConverter {
    /// <summary>
    /// Returns a new two-byte array holding value in the requested order, or an all-zero array for
    /// an endian value other than Little or Big. Example: 0x1234 gives 34 12 for Little and 12 34
    /// for Big.
    /// </summary>
    public static byte[] GetBytes(ushort value, EvbeFen.Endian endian) {
        byte[] bytes = new byte[2];
        if (endian == EvbeFen.Endian.Little) {
            bytes[0] = (byte)value;
            bytes[1] = (byte)(value >> 8);
        } else if (endian == EvbeFen.Endian.Big) {
            bytes[0] = (byte)(value >> 8);
            bytes[1] = (byte)value;
        }

        return bytes;
    }

    /// <summary>
    /// The assignments run out of index order, but each index gets exactly one byte, so 0x11223344
    /// still comes out as 44 33 22 11 for Little and 11 22 33 44 for Big.
    /// </summary>
    public static byte[] GetBytes(uint value, EvbeFen.Endian endian) {
        byte[] bytes = new byte[4];
        if (endian == EvbeFen.Endian.Little) {
            bytes[0] = (byte)value;
            bytes[2] = (byte)(value >> 16);
            bytes[1] = (byte)(value >> 8);
            bytes[3] = (byte)(value >> 24);
        } else if (endian == EvbeFen.Endian.Big) {
            bytes[0] = (byte)(value >> 24);
            bytes[2] = (byte)(value >> 8);
            bytes[1] = (byte)(value >> 16);
            bytes[3] = (byte)value;
        }

        return bytes;
    }

    /// <summary>
    /// Shifting a negative short sign-extends it first, but each byte cast keeps only the low eight
    /// bits, so -2 becomes FE FF for Little.
    /// </summary>
    public static byte[] GetBytes(short value, EvbeFen.Endian endian) {
        byte[] bytes = new byte[2];
        if (endian == EvbeFen.Endian.Little) {
            bytes[0] = (byte)value;
            bytes[1] = (byte)(value >> 8);
        } else if (endian == EvbeFen.Endian.Big) {
            bytes[0] = (byte)(value >> 8);
            bytes[1] = (byte)value;
        }

        return bytes;
    }

    public static byte[] GetBytes(int value, EvbeFen.Endian endian) {
        byte[] bytes = new byte[4];
        if (endian == EvbeFen.Endian.Little) {
            bytes[0] = (byte)value;
            bytes[2] = (byte)(value >> 16);
            bytes[1] = (byte)(value >> 8);
            bytes[3] = (byte)(value >> 24);
        } else if (endian == EvbeFen.Endian.Big) {
            bytes[0] = (byte)(value >> 24);
            bytes[2] = (byte)(value >> 8);
            bytes[1] = (byte)(value >> 16);
            bytes[3] = (byte)value;
        }

        return bytes;
    }

    /// <summary>
    /// BitConverter yields host order, so the array is reversed only when the host order differs
    /// from the one asked for. On a little-endian host, a Big request flips all four bytes.
    /// </summary>
    public static byte[] GetBytes(float value, EvbeFen.Endian endian) {
        byte[] array = BitConverter.GetBytes(value);
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        return array;
    }

    /// <summary>
    /// Writes two bytes starting at offset into an existing array, so the array must reach offset +
    /// 1. Any endian value other than Little or Big returns without touching the buffer.
    /// </summary>
    public static void WriteUInt16(ushort value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[offset] = (byte)(value >> 8);
        buffer[offset + 1] = (byte)value;
    }

    /// <summary>
    /// The Span form always writes at index 0, so callers slice the span to the target position
    /// first, as the WriteHalf array overload does.
    /// </summary>
    public static void WriteUInt16(ushort value, EvbeFen.Endian endian, Span<byte> buffer) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[0] = (byte)(value >> 8);
        buffer[1] = (byte)value;
    }

    /// <summary>
    /// Only the low 24 bits of value are stored and any higher bits are dropped, so 0x01AABBCC
    /// written Little gives CC BB AA.
    /// </summary>
    public static void WriteUInt24(uint value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[offset] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
    }

    public static void WriteUInt24(uint value, EvbeFen.Endian endian, Span<byte> buffer) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[0] = (byte)value;
            buffer[2] = (byte)(value >> 16);
            buffer[1] = (byte)(value >> 8);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[0] = (byte)(value >> 16);
        buffer[2] = (byte)value;
        buffer[1] = (byte)(value >> 8);
    }

    /// <summary>
    /// The shuffled assignment order has no effect on the result, and the layout matches
    /// GetBytes(uint).
    /// </summary>
    public static void WriteUInt32(uint value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[offset + 3] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset] = (byte)value;
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 3] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
    }

    public static void WriteUInt32(uint value, EvbeFen.Endian endian, Span<byte> buffer) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[3] = (byte)(value >> 24);
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)(value >> 16);
            buffer[0] = (byte)value;
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[0] = (byte)(value >> 24);
        buffer[2] = (byte)(value >> 8);
        buffer[3] = (byte)value;
        buffer[1] = (byte)(value >> 16);
    }

    public static void WriteInt16(short value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[offset] = (byte)(value >> 8);
        buffer[offset + 1] = (byte)value;
    }

    public static void WriteInt16(short value, EvbeFen.Endian endian, Span<byte> buffer) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[0] = (byte)(value >> 8);
        buffer[1] = (byte)value;
    }

    /// <summary>
    /// Stores the low three bytes of a two's-complement int, so -1 becomes FF FF FF in either order
    /// and the sign survives only as the top bit of the 24-bit field.
    /// </summary>
    public static void WriteInt24(int value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[offset] = (byte)value;
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 1] = (byte)(value >> 8);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[offset] = (byte)(value >> 16);
        buffer[offset + 1] = (byte)(value >> 8);
        buffer[offset + 2] = (byte)value;
    }

    public static void WriteInt24(int value, EvbeFen.Endian endian, Span<byte> buffer) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)(value >> 16);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[0] = (byte)(value >> 16);
        buffer[1] = (byte)(value >> 8);
        buffer[2] = (byte)value;
    }

    public static void WriteInt32(int value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    public static void WriteInt32(int value, EvbeFen.Endian endian, Span<byte> buffer) {
        if (endian == EvbeFen.Endian.Little) {
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
            buffer[2] = (byte)(value >> 16);
            buffer[3] = (byte)(value >> 24);
            return;
        }

        if (endian != EvbeFen.Endian.Big) {
            return;
        }

        buffer[0] = (byte)(value >> 24);
        buffer[1] = (byte)(value >> 16);
        buffer[2] = (byte)(value >> 8);
        buffer[3] = (byte)value;
    }

    /// <summary>
    /// Gets the four bytes the same way as GetBytes(float), then copies them to offset, allocating
    /// a temporary array on every call.
    /// </summary>
    public static void WriteSingle(float value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        byte[] array = BitConverter.GetBytes(value);
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        buffer[offset] = array[0];
        buffer[offset + 2] = array[2];
        buffer[offset + 1] = array[1];
        buffer[offset + 3] = array[3];
    }

    public static void WriteSingle(float value, EvbeFen.Endian endian, Span<byte> buffer) {
        byte[] array = BitConverter.GetBytes(value);
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        buffer[0] = array[0];
        buffer[2] = array[2];
        buffer[1] = array[1];
        buffer[3] = array[3];
    }

    /// <summary>
    /// The whole eight-byte array is reversed, not each half, so a Big request on a little-endian
    /// host puts the sign-and-exponent byte first.
    /// </summary>
    public static void WriteDouble(double value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        byte[] array = BitConverter.GetBytes(value);
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        buffer[offset] = array[0];
        buffer[offset + 2] = array[2];
        buffer[offset + 4] = array[4];
        buffer[offset + 6] = array[6];
        buffer[offset + 1] = array[1];
        buffer[offset + 3] = array[3];
        buffer[offset + 5] = array[5];
        buffer[offset + 7] = array[7];
    }

    public static void WriteDouble(double value, EvbeFen.Endian endian, Span<byte> buffer) {
        byte[] array = BitConverter.GetBytes(value);
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        buffer[0] = array[0];
        buffer[2] = array[2];
        buffer[4] = array[4];
        buffer[6] = array[6];
        buffer[1] = array[1];
        buffer[3] = array[3];
        buffer[5] = array[5];
        buffer[7] = array[7];
    }

    /// <summary>
    /// AsSpan(offset) throws if offset lies past the end of the array, before any byte is written.
    /// </summary>
    public static void WriteHalf(float value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        WriteHalf(value, endian, buffer.AsSpan(offset));
    }

    /// <summary>
    /// Converts a single-precision value to the 16-bit half layout (1 sign, 5 exponent, 10 mantissa
    /// bits) and writes it with WriteUInt16. The float's bits are reinterpreted as a uint, then
    /// split into the sign, the 8-bit exponent and the 23-bit mantissa.
    /// </summary>
    public static unsafe void WriteHalf(float value, EvbeFen.Endian endian, Span<byte> buffer) {
        uint num = *(uint*)&value;
        uint num2 = (num & 2147483648u) >> 31;
        uint num3 = (num & 2139095040u) >> 23;
        uint num4 = num & 8388607u;
        // A zero float exponent covers both zero and float subnormals, which are too small for a
        // half. Only the sign is kept, so -0.0 stays negative zero.
        if (num3 == 0) {
            WriteUInt16((ushort)(num2 << 15), endian, buffer);
            return;
        }

        // Rebiases from the float bias of 127 to the half bias of 15. Example: 1.0f has exponent
        // 127, which becomes 15, and mantissa 0, so the result is 0x3C00.
        int num5 = (int)num3 - 127 + 15;
        uint num6;
        uint num7;
        uint num8;
        // Too large for a half, including float infinity and NaN, whose exponent 255 rebiases to
        // 143. The exponent and mantissa fields are filled with ones, giving 0x7FFF, or 0xFFFF
        // when the sign is set.
        if (num5 > 31) {
            num6 = 31u;
            num7 = 1023u;
            num8 = (num2 << 15) + (num6 << 10) + num7;
            WriteUInt16((ushort)num8, endian, buffer);
            return;
        }

        // Below -10, even the smallest half subnormal cannot hold the shifted value, so it is
        // written as signed zero.
        if (num5 < -10) {
            num6 = 0u;
            num7 = 0u;
            num8 = (num2 << 15) + (num6 << 10) + num7;
            WriteUInt16((ushort)num8, endian, buffer);
            return;
        }

        // Exponents from -10 to 0 become half subnormals. The implicit leading one is restored and
        // the mantissa shifted right by 13 - num5 (the subtraction binds before the shift),
        // leaving one extra bit for rounding. Example: 2^-15 rebiases to 0, 0x800000 >> 13 is
        // 0x400, and rounding gives 0x200.
        if (num5 <= 0) {
            num6 = 0u;
            uint num9 = num4 | 8388608u;
            num7 = num9 >> 13 - num5;
            // Adding one before dropping the extra bit rounds halfway cases upward.
            num7 = (num7 + 1) >> 1;
            num8 = (num2 << 15) + (num6 << 10) + num7;
            WriteUInt16((ushort)num8, endian, buffer);
            return;
        }

        num6 = (uint)num5;
        // Keeping 11 of the 23 mantissa bits leaves one guard bit for the rounding on the next
        // line. A carry out of the mantissa spills into the exponent, which yields the next power
        // of two.
        num7 = num4 >> 12;
        num7 = (num7 + 1) >> 1;
        num8 = (num2 << 15) + (num6 << 10) + num7;
        // If the rounding carry pushes an exponent of 31 past its field, it reaches bit 15 and
        // changes the sign. That mismatch is caught here and the value is saturated as in the
        // too-large case.
        if ((num8 & 0x8000u) != num2 << 15) {
            num6 = 31u;
            num7 = 1023u;
            num8 = (num2 << 15) + (num6 << 10) + num7;
        }

        WriteUInt16((ushort)num8, endian, buffer);
    }

    public static void WriteDateTime(DateTime value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) {
        WriteDateTime(value, endian, buffer.AsSpan(offset));
    }

    /// <summary>
    /// Stores the date through WriteDouble as a double count of days since the fixed epoch below,
    /// fraction of a day included. The DateTime's Kind is not looked at.
    /// </summary>
    public static void WriteDateTime(DateTime value, EvbeFen.Endian endian, Span<byte> buffer) {
        DateTime dateTime = new DateTime(1899, 12, 30);
        TimeSpan timeSpan = value - dateTime;
        double num = timeSpan.TotalDays;
        WriteDouble(num, endian, buffer);
    }

    public static void WritePascalString(string value, int fixedLength, byte[] buffer, int offset = 0) {
        WritePascalString(value, fixedLength, buffer.AsSpan(offset));
    }

    /// <summary>
    /// Writes a length byte followed by at most fixedLength ASCII bytes. -1 means the maximum of
    /// 255, and values outside -1..255 throw before anything is written. Example: "HELLO" with
    /// fixedLength 3 writes 03 'H' 'E' 'L'.
    /// </summary>
    public static void WritePascalString(string value, int fixedLength, Span<byte> buffer) {
        if (fixedLength < -1 || fixedLength > 255) {
            throw new ArgumentOutOfRangeException("fixedLength");
        }

        if (fixedLength == -1) {
            fixedLength = 255;
        }

        // Encoding.ASCII replaces characters outside ASCII with '?' instead of throwing.
        byte[] bytes = Encoding.ASCII.GetBytes(value);
        byte b = (byte)Math.Min(bytes.Length, fixedLength);
        // Only b bytes are copied, and bytes after them up to fixedLength keep their old contents,
        // so the buffer needs b + 1 bytes, not fixedLength + 1.
        for (int i = 0; i < b; i++) {
            buffer[i + 1] = bytes[i];
        }

        buffer[0] = b;
    }

    public static void WriteBcd(int value, int digits, byte[] buffer, int offset = 0) {
        WriteBcd(value, digits, buffer.AsSpan(offset));
    }

    /// <summary>
    /// Packs value into BCD, two decimal digits per byte with the more significant digit in the
    /// high nibble, reading digits from the left through PowersOfTen. Example: 1234 with 4 digits
    /// gives 0x12 0x34. With 3 digits it gives 0x23 0x40, since only the last three digits are read
    /// and the odd count leaves the final low nibble zero. A digits value of 0 writes nothing, and
    /// above 9 the table lookup throws.
    /// </summary>
    public static void WriteBcd(int value, int digits, Span<byte> buffer) {
        for (int i = 0; digits != 0; i++) {
            int num = value / PowersOfTen[digits - 1] % 10;
            buffer[i] = (byte)(num << 4);
            digits--;
            if (digits != 0) {
                num = value / PowersOfTen[digits - 1] % 10;
                ref byte reference = ref buffer[i];
                reference |= (byte)num;
                digits--;
            }
        }
    }

    /// <summary>
    /// Builds the value byte by byte from offset. An endian value other than Little or Big returns
    /// 0 without reading.
    /// </summary>
    public static ushort ReadUInt16(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        ushort num = 0;
        if (endian == EvbeFen.Endian.Little) {
            num = source[offset++];
            num |= (ushort)(source[offset++] << 8);
        } else if (endian == EvbeFen.Endian.Big) {
            num = (ushort)(source[offset++] << 8);
            num |= source[offset++];
        }

        return num;
    }

    /// <summary>
    /// Reads from index 0, so callers slice to the field first; ReadHalf relies on this overload.
    /// </summary>
    public static ushort ReadUInt16(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        ushort num = 0;
        int num2 = 0;
        if (endian == EvbeFen.Endian.Little) {
            num = source[num2++];
            num |= (ushort)(source[num2++] << 8);
        } else if (endian == EvbeFen.Endian.Big) {
            num = (ushort)(source[num2++] << 8);
            num |= source[num2++];
        }

        return num;
    }

    /// <summary>
    /// The 24-bit result sits in the low three bytes, so it is never negative and its top byte
    /// stays zero.
    /// </summary>
    public static uint ReadUInt24(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        uint num = 0u;
        if (endian == EvbeFen.Endian.Little) {
            num = source[offset++];
            num |= (uint)(source[offset++] << 8);
            num |= (uint)(source[offset++] << 16);
        } else if (endian == EvbeFen.Endian.Big) {
            num = (uint)(source[offset++] << 16);
            num |= (uint)(source[offset++] << 8);
            num |= source[offset++];
        }

        return num;
    }

    public static uint ReadUInt24(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        uint num = 0u;
        int num2 = 0;
        if (endian == EvbeFen.Endian.Little) {
            num = source[num2++];
            num |= (uint)(source[num2++] << 8);
            num |= (uint)(source[num2++] << 16);
        } else if (endian == EvbeFen.Endian.Big) {
            num = (uint)(source[num2++] << 16);
            num |= (uint)(source[num2++] << 8);
            num |= source[num2++];
        }

        return num;
    }

    public static uint ReadUInt32(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        uint num = 0u;
        if (endian == EvbeFen.Endian.Little) {
            num = source[offset++];
            num |= (uint)(source[offset++] << 8);
            num |= (uint)(source[offset++] << 16);
            num |= (uint)(source[offset++] << 24);
        } else if (endian == EvbeFen.Endian.Big) {
            num = (uint)(source[offset++] << 24);
            num |= (uint)(source[offset++] << 16);
            num |= (uint)(source[offset++] << 8);
            num |= source[offset++];
        }

        return num;
    }

    public static uint ReadUInt32(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        uint num = 0u;
        int num2 = 0;
        if (endian == EvbeFen.Endian.Little) {
            num = source[num2++];
            num |= (uint)(source[num2++] << 8);
            num |= (uint)(source[num2++] << 16);
            num |= (uint)(source[num2++] << 24);
        } else if (endian == EvbeFen.Endian.Big) {
            num = (uint)(source[num2++] << 24);
            num |= (uint)(source[num2++] << 16);
            num |= (uint)(source[num2++] << 8);
            num |= source[num2++];
        }

        return num;
    }

    /// <summary>
    /// The (short) cast of the shifted high byte carries that byte's top bit into the sign, so FF
    /// FE read Big, or FE FF read Little, give -2.
    /// </summary>
    public static short ReadInt16(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        short num = 0;
        if (endian == EvbeFen.Endian.Little) {
            num = source[offset++];
            num |= (short)(source[offset++] << 8);
        } else if (endian == EvbeFen.Endian.Big) {
            num = (short)(source[offset++] << 8);
            num |= source[offset++];
        }

        return num;
    }

    public static short ReadInt16(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        short num = 0;
        int num2 = 0;
        if (endian == EvbeFen.Endian.Little) {
            num = source[num2++];
            num |= (short)(source[num2++] << 8);
        } else if (endian == EvbeFen.Endian.Big) {
            num = (short)(source[num2++] << 8);
            num |= source[num2++];
        }

        return num;
    }

    /// <summary>
    /// Shifting a byte into bits 24-31 of an int sets the sign when that byte is 0x80 or above, so
    /// 80 00 00 00 read Big is int.MinValue.
    /// </summary>
    public static int ReadInt32(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        int num = 0;
        if (endian == EvbeFen.Endian.Little) {
            num = source[offset++];
            num |= source[offset++] << 8;
            num |= source[offset++] << 16;
            num |= source[offset++] << 24;
        } else if (endian == EvbeFen.Endian.Big) {
            num = source[offset++] << 24;
            num |= source[offset++] << 16;
            num |= source[offset++] << 8;
            num |= source[offset++];
        }

        return num;
    }

    public static int ReadInt32(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        int num = 0;
        int num2 = 0;
        if (endian == EvbeFen.Endian.Little) {
            num = source[num2++];
            num |= source[num2++] << 8;
            num |= source[num2++] << 16;
            num |= source[num2++] << 24;
        } else if (endian == EvbeFen.Endian.Big) {
            num = source[num2++] << 24;
            num |= source[num2++] << 16;
            num |= source[num2++] << 8;
            num |= source[num2++];
        }

        return num;
    }

    /// <summary>
    /// BitConverter.ToSingle decodes in host order, so the four bytes taken from offset are
    /// reversed first when the requested order differs.
    /// </summary>
    public static float ReadSingle(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        byte[] array = ArrayExtensions.Slice(source, offset, 4);
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        return BitConverter.ToSingle(array, 0);
    }

    /// <summary>
    /// ToArray copies the span, so the reversal never changes the caller's bytes. A span shorter
    /// than four bytes makes Slice throw.
    /// </summary>
    public static float ReadSingle(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        byte[] array = source.Slice(0, 4).ToArray();
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        return BitConverter.ToSingle(array, 0);
    }

    public static double ReadDouble(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        byte[] array = ArrayExtensions.Slice(source, offset, 8);
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        return BitConverter.ToDouble(array, 0);
    }

    public static double ReadDouble(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        byte[] array = source.Slice(0, 8).ToArray();
        EvbeFen.Endian hostEndian = BitConverter.IsLittleEndian ? EvbeFen.Endian.Little : EvbeFen.Endian.Big;
        if (hostEndian != endian) {
            Array.Reverse(array);
        }

        return BitConverter.ToDouble(array, 0);
    }

    public static float ReadHalf(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        return ReadHalf(source.AsSpan(offset), endian);
    }

    /// <summary>
    /// Expands a 16-bit half, read with ReadUInt16, into a float: it splits out the sign, 5-bit
    /// exponent and 10-bit mantissa, rebuilds the 32-bit float pattern and reinterprets it as a
    /// float.
    /// </summary>
    public static unsafe float ReadHalf(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        ushort num = ReadUInt16(source, endian);
        uint num2 = (num & 0x8000u) >> 15;
        uint num3 = (num & 0x7C00u) >> 10;
        uint num4 = num & 0x3FFu;
        uint num6;
        uint num7;
        uint num8;
        if (num3 == 0) {
            // Exponent and mantissa both zero give a signed zero.
            if (num4 == 0) {
                num6 = num2 << 31;
                return *(float*)&num6;
            }

            // For a half subnormal, the mantissa is shifted left until its leading one reaches bit
            // 10, counting shifts in num9 from -1 so the first shift counts as zero. That bit
            // becomes the implicit one and is masked off. Example: mantissa 0x200 needs one shift,
            // num9 is 0, the exponent is 112, and the result is 2^-15.
            int num9 = -1;
            uint num10 = num4;
            do {
                num9++;
                num10 <<= 1;
            } while ((num10 & 0x400) == 0);

            num7 = (num10 & 0x3FFu) << 13;
            num8 = (uint)(112 - num9);
            num6 = (num2 << 31) | (num8 << 23) | num7;
            return *(float*)&num6;
        }

        // A normal half is rebiased from 15 to 127 and its mantissa widened by 13 bits. Example:
        // 0x3C00 has exponent 15, which becomes 127, and mantissa 0, giving 1.0f.
        num8 = num3 - 15 + 127;
        num7 = num4 << 13;
        num6 = (num2 << 31) | (num8 << 23) | num7;
        return *(float*)&num6;
    }

    public static DateTime ReadDateTime(byte[] source, EvbeFen.Endian endian, int offset = 0) {
        return ReadDateTime(source.AsSpan(offset), endian);
    }

    /// <summary>
    /// Reads a double day count from the fixed epoch. NaN and infinity are rejected before AddDays,
    /// which throws if the result falls outside the DateTime range.
    /// </summary>
    public static DateTime ReadDateTime(ReadOnlySpan<byte> source, EvbeFen.Endian endian) {
        double num = ReadDouble(source, endian);
        if (double.IsNaN(num) || double.IsInfinity(num)) {
            throw new ArgumentException("Value is NaN or infinity and cannot be converted to a valid date", StringTable.GetString(12811));
        }

        DateTime dateTime = new DateTime(1899, 12, 30);
        DateTime result = dateTime.AddDays(num);
        return result;
    }

    public static string ReadPascalString(byte[] source, int offset = 0) {
        return ReadPascalString(source.AsSpan(offset));
    }

    /// <summary>
    /// The first byte is the length. Slice throws if fewer bytes than that follow it, and an empty
    /// span throws on the first read.
    /// </summary>
    public static string ReadPascalString(ReadOnlySpan<byte> source) {
        byte b = source[0];
        return Encoding.ASCII.GetString(source.Slice(1, b));
    }

    public static string ReadNullTerminatedString(byte[] source, Encoding encoding, int offset = 0) {
        return ReadNullTerminatedString(source.AsSpan(offset), encoding);
    }

    /// <summary>
    /// Decodes the bytes before the first zero byte. The search is for a single zero byte, not an
    /// encoding-sized terminator, and a span with no zero byte throws.
    /// </summary>
    public static string ReadNullTerminatedString(ReadOnlySpan<byte> source, Encoding encoding) {
        int num = source.IndexOf<byte>(0);
        if (num == -1) {
            throw new ArgumentException("No null terminator");
        }

        int num2 = num;
        return encoding.GetString(source.Slice(0, num2));
    }

    public static string ReadZeroPaddedString(byte[] source, Encoding encoding, int offset = 0) {
        return ReadZeroPaddedString(source.AsSpan(offset), encoding);
    }

    /// <summary>
    /// With no zero byte, the whole span is decoded instead of throwing as the null-terminated
    /// reader does.
    /// </summary>
    public static string ReadZeroPaddedString(ReadOnlySpan<byte> source, Encoding encoding) {
        int num = source.Length;
        int num3 = source.IndexOf<byte>(0);
        if (num3 != -1) {
            num = num3;
        }

        return encoding.GetString(source.Slice(0, num));
    }

    public static int ReadBcd(byte[] source, int digits, int offset = 0) {
        return ReadBcd(source.AsSpan(offset), digits);
    }

    /// <summary>
    /// Decodes packed BCD high nibble first, up to nine digits, so the result always fits an int
    /// (at most 999,999,999).
    /// </summary>
    public static int ReadBcd(ReadOnlySpan<byte> source, int digits) {
        if (digits <= 0 || digits > 9) {
            throw new ArgumentOutOfRangeException(StringTable.GetString(13048));
        }

        int num = source.Length;
        // Each byte holds two digits, so for example 3 digits need at least 2 bytes.
        if (num * 2 < digits) {
            throw new ArgumentException("Input array is too short");
        }

        int num2 = 0;
        int num3 = 0;
        int i = 0;
        // Example: bytes 0x12 0x34 with 3 digits give 1, then 12, then 123, stopping after the
        // high nibble of the second byte. Any nibble above 9 throws.
        while (num3 < digits) {
            int num4 = source[i] >> 4;
            if (num4 > 9) {
                throw new ArgumentException(StringTable.GetString(12643), "contents");
            }

            num2 *= 10;
            num2 += num4;
            num3++;
            // An odd digit count stops here, leaving the last byte's low nibble unread.
            if (num3 == digits) {
                break;
            }

            num4 = source[i] & 0xF;
            if (num4 > 9) {
                throw new ArgumentException(StringTable.GetString(12643), "contents");
            }

            num2 *= 10;
            num2 += num4;
            num3++;
            i++;
        }

        return num2;
    }

    public static bool IsActive(uint value, int bit) => IsBitSet(value, bit);

    /// <summary>
    /// Bit 0 is the least significant bit of value.
    /// </summary>
    public static bool IsBitSet(uint value, int bit) {
        return ((long)value & (1 << bit)) != 0;
    }

    // The names below are the ones callers use for the readers and writers above.
    public static ushort ToUInt16(byte[] source, EvbeFen.Endian endian, int offset = 0) => ReadUInt16(source, endian, offset);
    public static ushort ToUInt16(ReadOnlySpan<byte> source, EvbeFen.Endian endian) => ReadUInt16(source, endian);
    public static uint ToUInt24(byte[] source, EvbeFen.Endian endian, int offset = 0) => ReadUInt24(source, endian, offset);
    public static uint ToUInt24(ReadOnlySpan<byte> source, EvbeFen.Endian endian) => ReadUInt24(source, endian);
    public static uint ToUInt32(byte[] source, EvbeFen.Endian endian, int offset = 0) => ReadUInt32(source, endian, offset);
    public static uint ToUInt32(ReadOnlySpan<byte> source, EvbeFen.Endian endian) => ReadUInt32(source, endian);
    public static short ToInt16(ReadOnlySpan<byte> source, EvbeFen.Endian endian) => ReadInt16(source, endian);
    public static int ToInt32(byte[] source, EvbeFen.Endian endian, int offset = 0) => ReadInt32(source, endian, offset);
    public static int ToInt32(ReadOnlySpan<byte> source, EvbeFen.Endian endian) => ReadInt32(source, endian);
    public static float ToSingle(byte[] source, EvbeFen.Endian endian, int offset = 0) => ReadSingle(source, endian, offset);
    /// <summary>
    /// ConvertTo16 and ConvertTo32 are unsigned reads; they return ushort and uint, not signed
    /// values.
    /// </summary>
    public static ushort ConvertTo16(byte[] source, EvbeFen.Endian endian, int offset = 0) => ReadUInt16(source, endian, offset);
    public static uint ConvertTo32(byte[] source, EvbeFen.Endian endian, int offset = 0) => ReadUInt32(source, endian, offset);
    public static void CopyBytes(ushort value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) => WriteUInt16(value, endian, buffer, offset);
    public static void CopyBytes(uint value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) => WriteUInt32(value, endian, buffer, offset);
    public static void PutUInt16(ushort value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) => WriteUInt16(value, endian, buffer, offset);
    public static void PutUInt24(uint value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) => WriteUInt24(value, endian, buffer, offset);
    public static void ConvertFrom16(ushort value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) => WriteUInt16(value, endian, buffer, offset);
    public static void ConvertFrom32(uint value, EvbeFen.Endian endian, byte[] buffer, int offset = 0) => WriteUInt32(value, endian, buffer, offset);
    /// <summary>
    /// These four resolve to GetBytes(ushort) or GetBytes(uint) by parameter type, so the 16 forms
    /// return two bytes and the 32 forms four.
    /// </summary>
    public static byte[] GetBytes16(ushort value, EvbeFen.Endian endian) => GetBytes(value, endian);
    public static byte[] GetBytes32(uint value, EvbeFen.Endian endian) => GetBytes(value, endian);
    public static byte[] GetUInt16Bytes(ushort value, EvbeFen.Endian endian) => GetBytes(value, endian);
    public static byte[] GetUInt32Bytes(uint value, EvbeFen.Endian endian) => GetBytes(value, endian);

    /// <summary>
    /// WriteBcd indexes this table by digits - 1, so its nine entries cover 1 to 9 digits.
    /// </summary>
    private static readonly int[] PowersOfTen = new int[] { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000 };
}

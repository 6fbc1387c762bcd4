/*
 * Computes table-driven 8-bit CRCs for any CRC-8 parameter set. The constructor precomputes a
 * 256-entry table from the polynomial, by left shifts or, when reversed, by right shifts with a
 * bit-reflected polynomial. Update folds bytes into the running register through that table, and
 * GetChecksum applies the final XOR. Data may be split across several Update calls with the same
 * result as one call over the joined bytes; Reset starts a new message.
 */
using System;
using EvbeFen.Checksums;

internal class Crc8Calculator
{
    private readonly byte[] _crcTable;
    private readonly byte _initialValue;
    private readonly byte _xorOutValue;

    /// <summary>
    /// Running CRC register before the final XOR; it starts at, and resets to, _initialValue.
    /// </summary>
    private byte _value;

    /// <summary>
    /// Default parameters: polynomial 0x07, no reflection, initial value and final XOR both zero.
    /// </summary>
    public Crc8Calculator() : this(7, false, 0, 0) {}


    public Crc8Calculator(Crc8Params parms)
        : this(
            parms.Polynomial,
            parms.Reversed,
            parms.InitValue,
            parms.XorOutValue) {}


    /// <remarks>Use this constructor if you're implementing any other CRC8 algo described on the page http://reveng.sourceforge.net/crc-catalogue/1-15.htm#crc.cat.crc-8</remarks>
    public Crc8Calculator(byte polynome, bool reversed, byte initialValue, byte xorOutValue) {
        _initialValue = initialValue;
        _xorOutValue = xorOutValue;

        // Reflected algorithms need the right-shifting table; the wrong table gives a different
        // CRC for the same bytes.
        if (reversed) {
            BuildReverseTable(polynome, out _crcTable);
        } else {
            BuildTable(polynome, out _crcTable);
        }

        _value = _initialValue;
    }


    public void Reset() {
        _value = _initialValue;
    }

    public void Update(ReadOnlySpan<byte> data) {
        _value = ComputeChecksumCore(_value, data);
    }

    /// <exception cref="ArgumentNullException">buffer is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">offset or count do not denote a valid range of buffer.</exception>
    public void Update(byte[] buffer, int offset, int count) {
        if (buffer == null)
            throw new ArgumentNullException("buffer");
        // offset may equal buffer.Length, which with count 0 denotes an empty range.
        if (offset < 0 || offset > buffer.Length)
            throw new ArgumentOutOfRangeException("offset");
        if (count < 0 || offset + count > buffer.Length)
            throw new ArgumentOutOfRangeException("count");

        Update(new ReadOnlySpan<byte>(buffer, offset, count));
    }

    public void Update(byte[] data) {
        Update(data, 0, data.Length);
    }

    public byte GetChecksum() {
        // _value is left untouched, so further Update calls continue the same message.
        return (byte) (_value ^ _xorOutValue);
    }

    /// <summary>
    /// Entry i is byte i after eight shift-and-divide steps; with polynomial 0x07, i=1 reaches 0x80
    /// after seven plain shifts, then the eighth shift and XOR give table[1]=0x07.
    /// </summary>
    private void BuildTable(byte polynome, out byte[] table) {
        const byte TOPBIT = (byte) (1 << 7);

        table = new byte[256];

        for (var i = 0; i < table.Length; ++i) {
            var curByte = (byte) i;
            for (var bit = 0; bit < 8; ++bit) {
                if ((curByte & TOPBIT) != 0) {
                    curByte <<= 1;
                    curByte ^= polynome;
                } else {
                    curByte <<= 1;
                }
            }

            table[i] = curByte;
        }
    }

    private void BuildReverseTable(byte polynome, out byte[] table) {
        const uint TOPBIT = 1;

        table = new byte[256];

        // The polynomial is bit-reversed to match right shifting, e.g. 0x07 becomes 0xE0.
        uint reversePoly = Reflect(polynome, 8);

        for (var i = 0; i < table.Length; ++i) {
            var curByte = (byte) i;
            for (var bit = 0; bit < 8; ++bit) {
                if ((curByte & TOPBIT) != 0) {
                    curByte >>= 1;
                    curByte ^= (byte) reversePoly;
                } else {
                    curByte >>= 1;
                }
            }

            table[i] = curByte;
        }
    }

    private byte ComputeChecksumCore(byte crc, ReadOnlySpan<byte> buffer)
    {
        foreach (byte data in buffer)
        {
            // An 8-bit register is shifted out entirely by one byte, so the entry for crc XOR data
            // is the whole new register; with default parameters, crc 0 and data 0x01 give 0x07.
            byte tableIndex = (byte)(crc ^ data);
            crc = _crcTable[(int)tableIndex];
        }

        return crc;
    }

    /// <summary>
    /// Moves bit i of val to bit len-1-i; bits at or above len are dropped.
    /// </summary>
    private uint Reflect(uint val, int len)
    {
        uint result = 0x00;

        for (var i = 0; i < len; i++)
        {
            if ((val & 0x01) != 0)
                result |= (uint)1 << (len - 1 - i);

            val >>= 1;
        }

        return result;
    }

    /// <summary>
    /// Each call builds a new calculator, so the table is rebuilt every time.
    /// </summary>
    public static byte Compute(ReadOnlySpan<byte> buffer) {
        var crc = new Crc8Calculator();
        crc.Update(buffer);
        return crc.GetChecksum();
    }

    /// <exception cref="ArgumentNullException">buffer is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">offset or count do not denote a valid range of buffer.</exception>
    public static byte Compute(byte[] buffer, int offset, int count) {
        var crc = new Crc8Calculator();
        crc.Update(buffer, offset, count);

        return crc.GetChecksum();
    }

    public static byte Compute(byte[] buffer) {
        return Compute(buffer, 0, buffer.Length);
    }
}

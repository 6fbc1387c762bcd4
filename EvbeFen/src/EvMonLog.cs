/*
 * Decodes parameter definitions out of a binary image using big-endian reads at absolute
 * addresses. SegmentReader wraps a byte array whose first byte sits at a base address, and it
 * turns every address into an array index by subtracting that base. It can be built from the raw
 * body or from an LZMA-compressed block. LogParamTable walks a zero-terminated list of 32-bit
 * pointers and decodes each pointed-to record into an analog or digital parameter. Strings in the
 * image are reached through 32-bit pointers to zero-terminated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Bluetooth;
using EvbeFen.Logging;
using System.IO;
using SevenZip.Compression.LZMA;

internal class LogParamTable
{
    public const ushort RecordNone = 0;
    public const ushort RecordStandard = 1;
    public const ushort RecordAlternate = 1;
    public const ushort RecordExtended = 2;

    public LogParam[] LogParams { get; private set; }

    /// <summary>
    /// Starting at index, reads one 32-bit record pointer every 4 bytes until it reads a zero
    /// pointer. Debug-only parameters are decoded but dropped from LogParams.
    /// </summary>
    public LogParamTable(SegmentReader buffer, uint index)
    {
        var parameters = new List<LogParam>();
        uint paramIndex;

        while ((paramIndex = buffer.ReadUInt32(index)) != 0)
        {
            LogParam parameter = ParameterFromBinaryLog(buffer, paramIndex);
            if (parameter != null && !parameter.DebugOnly)
                parameters.Add(parameter);

            index += 4;
        }

        LogParams = parameters.ToArray();
    }

    /// <summary>
    /// The 16-bit word at the start of a record selects its kind: 0 is analog and 1 is digital. Any
    /// other value throws.
    /// </summary>
    private LogParam ParameterFromBinaryLog(SegmentReader buffer, uint index)
    {
        switch (buffer.ReadUInt16(index))
        {
            case 1:
                var digitalParam = new DigitalLogParam();
                DecodeParamBuildInfo(digitalParam, buffer, index);
                decodeDigitalParam(digitalParam, buffer, index);
                return digitalParam;

            case 0:
                var analogParam = new AnalogLogParam();
                DecodeParamBuildInfo(analogParam, buffer, index);
                decodeAnalogParam(analogParam, buffer, index);
                return analogParam;

            default:
                break;
        }

        throw new Exception(ResourceText.GetString(37794));
    }

    // Private Implementation
    private void DecodeParamBuildInfo(LogParam param, SegmentReader buffer, uint index)
    {
        // The record layout is flags at +0x02, name pointer at +0x04, description pointer at
        // +0x08, read-method code at +0x0C, address at +0x10 and data type at +0x14. Both pointers
        // must be non-zero, or ReadStringRef throws.
        var flags = buffer.ReadUInt16(index + 0x02);

        param.DataType          = (DataType)buffer.ReadUInt32(index + 0x14);
        param.Description       = buffer.ReadStringRef(index + 0x08);
        // Bit 1 of flags marks a debug-only parameter and bit 0 marks logging by default, so a
        // flags value of 3 sets both.
        param.DebugOnly         = (flags & 0x02)   != 0;
        param.Name              = buffer.ReadStringRef(index + 0x04);
        param.ReadMethod        = ParameterNames.GetNameByCode(buffer.ReadUInt32(index + 0x0C));
        param.LogByDefault      = (flags & 0x01)  != 0;
        param.ReadAddress       = buffer.ReadUInt32(index + 0x10);
        param.Origin            = EvbeFen.Logging.ParamOrigin.RaceRom;
    }

    private void decodeAnalogParam(AnalogLogParam analogParam, SegmentReader buffer, uint index)
    {
        // The word at +24 of an analog record points to a scaling block. It holds a unit-name
        // pointer, the offset and multiplier as floats at +4 and +8, an invert byte at +12 and the
        // decimals count at +13.
        var scalingIndex = buffer.ReadUInt32(index + 24);

        var scaling = new AnalogScaling
        {
            UnitName = buffer.ReadStringRef(scalingIndex),
            Offset = buffer.ReadSingle(scalingIndex + 4),
            Multiplier = buffer.ReadSingle(scalingIndex + 8),
            Invert = buffer.ReadByte(scalingIndex + 12) != (byte)0,
            Decimals = buffer.ReadByte(scalingIndex + 13)
        };

        analogParam.Scaling = scaling;
    }

    private void decodeDigitalParam(DigitalLogParam digitalParam, SegmentReader buffer, uint index)
    {
        // In a digital record, +28 points to a table of 12-byte entries. Each entry holds the
        // state value at +0 and a name pointer at +8, and the bytes at +4 are not read.
        var statesIndex = buffer.ReadUInt32(index + 28);
        var digitalStatesBuilder = new List<DigitalState>();

        while (true)
        {
            var value = buffer.ReadUInt32(statesIndex);
            var nameIndex = buffer.ReadUInt32(statesIndex + 8);

            // An entry whose name pointer is zero ends the table. That entry's value is read but
            // not kept.
            if (nameIndex == 0)
                break;

            var digitalState = new DigitalState
            {
                Value = value,
                Name = buffer.ReadCString(nameIndex)
            };

            digitalStatesBuilder.Add(digitalState);

            statesIndex += 12;
        }

        // A digital record keeps its mask at +24, at the same offset where an analog record keeps
        // its scaling pointer.
        digitalParam.Mask = buffer.ReadUInt32(index + 24);
        digitalParam.States = digitalStatesBuilder.ToArray();
    }
}

/// <summary>
/// Every read checks that the whole value lies between the base address and _end, and throws
/// otherwise.
/// </summary>
internal class SegmentReader
{
    private byte[] data;
    private uint position;
    private uint _end;

    public SegmentReader(byte[] _buffer, uint _position)
    {
        data = _buffer;
        position = _position;
        _end = position + (uint)data.Length;
    }

    public uint ReadUInt32(uint _index)
    {
        if (_index < this.position || _index + 4 > this._end)
            throw new Exception(ResourceText.GetString(37771));

        // With a base of 0x1000, address 0x1004 maps to data[4]. The bytes 00 00 01 2C there read
        // as 300.
        uint _indexC = _index - this.position;

        return (uint)((this.data[(int)_indexC] << 24) | (this.data[(int)_indexC + 1] << 16) | (this.data[(int)_indexC + 2] << 8) | this.data[(int)_indexC + 3]);
    }

    public int ReadInt32(uint _index)
    {
        // Reinterprets the bits, so 0xFFFFFFFF becomes -1.
        return (int)this.ReadUInt32(_index);
    }

    public ushort ReadUInt16(uint _index)
    {
        if (_index < this.position || _index + 2 > this._end)
            throw new Exception(ResourceText.GetString(37757));

        var index = _index - this.position;

        return (ushort)((this.data[(int)index] << 8) | this.data[(int)index + 1]);
    }

    public short ReadInt16(uint _index)
    {
        return (short)this.ReadUInt16(_index);
    }

    public float ReadSingle(uint _index)
    {
        if (_index < this.position || _index + 4 > this._end)
            throw new Exception(ResourceText.GetString(37713));

        var max_length = _index - this.position;

        // The four bytes are given to BitConverter in reverse order so that the big-endian float
        // in the image decodes on a little-endian host.
        return BitConverter.ToSingle(new byte[] { this.data[(int)max_length + 3], this.data[(int)max_length + 2], this.data[(int)max_length + 1], this.data[(int)max_length] }, 0);
    }

    public string ReadCString(uint _index)
    {
        if (_index < this.position || _index >= this._end)
            throw new Exception(ResourceText.GetString(37699));

        var index = _index - this.position;
        var _indexC = index;

        // Scans forward to the terminating zero byte. Text that runs to the end of the buffer
        // without one throws instead of returning a partial string.
        while (_indexC < data.Length && data[(int)_indexC] != 0)
            ++_indexC;

        if (_indexC >= data.Length)
            throw new Exception(ResourceText.GetString(37699));

        var i = _indexC - index;

        return encoding.GetString(this.data, (int)index, (int)i);
    }

    /// <summary>
    /// The text encoding is named by a resource string and is shared by all readers.
    /// </summary>
    private static Encoding encoding = Encoding.GetEncoding(ResourceText.GetString(37654));

    public string ReadStringRef(uint _index, bool _nullAllowed = false)
    {
        var _index2 = ReadUInt32(_index);

        // A zero pointer returns null only when the caller allows it. Otherwise it throws.
        if (_index2 == 0)
        {
            if (_nullAllowed)
                return null;

            throw new Exception(ResourceText.GetString(37685));
        }

        return ReadCString(_index2);
    }

    /// <summary>
    /// Skips the first 4 bytes of the input and reads the next 4 as a big-endian uncompressed
    /// length. It then LZMA-decodes the remaining stream, and the resulting reader's base is
    /// _position plus 4.
    /// </summary>
    public static SegmentReader FromLzmaBlock(byte[] _binaryLog, uint _position)
    {
        var rawStream = new MemoryStream(_binaryLog);
        var srcStream = new MemoryStream();

        rawStream.Seek(4, SeekOrigin.Current);
        _position += 4;

        var dataIn = new byte[4];
        rawStream.Read(dataIn, 0, dataIn.Length);

        uint lzmaBufferLength = (uint)dataIn[0] << 24;
        lzmaBufferLength |= (uint)dataIn[1] << 16;
        lzmaBufferLength |= (uint)dataIn[2] << 8;
        lzmaBufferLength |= (uint)dataIn[3];

        uint offset = (uint)(_binaryLog.Length - dataIn.Length);

        // These are the five LZMA property bytes that the decoder expects ahead of a stream. The
        // input carries none of its own.
        var decoderConfig = new byte[5]
        {
            (byte) 0x5D,
            0x00, 0x00, 0x01, 0x00
        };

        var decoder = new SevenZip.Compression.LZMA.Decoder();
        decoder.SetDecoderProperties(decoderConfig);
        decoder.Code(rawStream, srcStream, offset, lzmaBufferLength, null);

        return new SegmentReader(srcStream.ToArray(), _position);
    }

    /// <summary>
    /// Drops the 4-byte header but keeps _position as the base, so addresses map to the body with
    /// no extra shift.
    /// </summary>
    public static SegmentReader FromBodyAfterHeader(byte[] _binaryLog, uint _position)
    {
        var numArray = new byte[_binaryLog.Length - 4];

        Array.Copy(_binaryLog, 4, numArray, 0, numArray.Length);

        return new SegmentReader(numArray, _position);
    }

    public byte ReadByte(uint _index)
    {
        // This check works like the one in ReadUInt32, for a value one byte long.
        if (_index < this.position || _index + 1 > this._end)
            throw new Exception(ResourceText.GetString(37743));

        return data[(int)(_index - this.position)];
    }
}

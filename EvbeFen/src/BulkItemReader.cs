/*
 * Turns the parameter list into one-byte 0x21 requests keyed by the low byte of each read address,
 * then hands each reply's payload back to every parameter that shares it. Unsubscribe fills
 * readArray, BuildRequests must run after it to fill readBuffer and subparamByteStart, and
 * ParseResponse reads those two arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeFen;
using EvbeFen.Logging;

class BulkItemReader : LogSource
{
    // Be sure to keep readArray and readBuffer arrays in same order as we need to use readBuffer data correctly after the read!
    private bool[] readArray;
    /// <summary>
    /// Per parameter, the index of the request whose reply holds its value, or -1 when it is not
    /// read.
    /// </summary>
    private int[] readBuffer;
    /// <summary>
    /// Per parameter, the payload byte where decoding starts.
    /// </summary>
    private int[] subparamByteStart;

    public override string[] LookupNames
    {
        get
        {
            return _lookupNames;
        }
    }
    private readonly string[] _lookupNames = new[] { ParameterNames.NameFor513 };

    protected virtual bool UseBulkRead
    {
        get { return _useBulkRead; }
    }
    private readonly bool _useBulkRead;

    public BulkItemReader(Session session) : base(session) { }

    public override void Unsubscribe()
    {
        base.Unsubscribe();
        if (UseBulkRead)
        {
            beforeLogRequestBulk();
        }
        else
        {
            beforeLogRequestAll();
        }
    }

    private void beforeLogRequestAll()
    {
        readArray = new bool[Params.Count];
        for (int i = 0; i < Params.Count; i++)
        {
            readArray[i] = true;
        }
    }

    private void beforeLogRequestBulk()
    {
        byte lowByte;
        // Each parameter is tried once with 0x21 on its low address byte, and only a Reg00 result
        // marks it readable.
        readArray = new bool[Params.Count];
        for (int i = 0; i < Params.Count; i++)
        {
            lowByte = (byte)(Params[i].ReadAddress & 0xFF);
            RegisterId registerId = Session.Buffer.Execute(0x21, lowByte, out byte[] _);
            readArray[i] = registerId == RegisterId.Reg00;
        }
    }

    public override Request[] BuildRequests()
    {
        var result = new List<Request>();
        byte lowByte;
        byte highByte;
        readBuffer = new int[Params.Count];
        subparamByteStart = new int[Params.Count];
        for (int i = 0; i < Params.Count; i++)
        {
            if (!readArray[i])
            {
                readBuffer[i] = -1;
                continue;
            }
            LogParam param = Params[i];
            lowByte = (byte)(param.ReadAddress & 0xFF);
            highByte = (byte)((param.ReadAddress & 0xFF0000) >> 16);
            // For ReadAddress 0x020034 the request byte is 0x34 and decoding starts at byte 1,
            // while 0x010034 reuses that request and starts at byte 0.
            highByte--;
            // See if we have already read this special RAM value, don't need to read it more than one per cycle
            int readBufferOffset = getIndexOfReadAddress(result, lowByte);
            if (readBufferOffset == -1)
            {
                readBufferOffset = result.Count;
                result.Add(new Request((byte)0x21, new byte[] { lowByte }));
            }
            readBuffer[i] = readBufferOffset;
            subparamByteStart[i] = highByte;
        }
        return result.ToArray();
    }

    public override void ParseResponse(Reply[] replies, int start, int count)
    {
        for (int paramIndex = 0; paramIndex < count; paramIndex++)
        {
            // paramIndex counts from start, matching the request index in readBuffer, so -1
            // entries never match.
            Reply data = replies[start + paramIndex];
            for (int i = 0; i < Params.Count; i++)
            {
                if (readBuffer[i] == paramIndex)
                {
                    DecodeValue(i, data.Payload, subparamByteStart[i], Endian.Big);
                }
            }
        }
    }

    private int getIndexOfReadAddress(List<Request> searchList, byte addr)
    {
        for (int i = 0; i < searchList.Count; i++)
        {
            // Only the first data byte is compared, the low address byte each request was built
            // with.
            if (searchList[i].Data[0] == addr)
            {
                return i;
            }
        }
        return -1;
    }
}

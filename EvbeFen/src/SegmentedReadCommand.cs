/*
 * Packs the readable log parameters greedily into 0xA8 requests, one three-byte address per data
 * byte, then routes each reply's bytes back to their parameters. Unsubscribe decides readability:
 * if any address exceeds 0xFFFF, a probe is sent and a nonzero result drops every such parameter.
 * BuildRequests records each parameter's request index and reply offset plus the request count,
 * which ParseResponse relies on. Unsubscribe, BuildRequests and ParseResponse must therefore run
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvbeFen;
using EvbeFen.Logging;

class SegmentedReadCommand : LogSource
{
    // Limit per request.
    private const int internalMaxLogParamCount = 43;

    // True for each log param that is read.
    private bool[] isReadable;

    /// <summary>
    /// Number of requests from the last BuildRequests; ParseResponse rejects any other reply count.
    /// </summary>
    private int requestCount;

    // Index of the request that reads each log param.
    private int[] outIndices;

    // Offset of each log param in the reply of its request.
    private int[] outOffsets;

    public override string[] LookupNames
    {
        get
        {
            return new string[]
            {
                ParameterNames.NameFor16900,
            };
        }
    }

    public SegmentedReadCommand(Session session) : base(session)
    {
    }

    /// <summary>
    /// isReadable is set only here, so this must run before BuildRequests; it is recomputed from
    /// the current Params.
    /// </summary>
    public override void Unsubscribe()
    {
        base.Unsubscribe();
        PreprocessSplitLogParams();
    }

    private void PreprocessSplitLogParams()
    {
        bool needsPreprocess = HasSplitLogParams(Params);
        if (!needsPreprocess)
        {
            InitNonSplitLogParams();
            return;
        }

        // Probe whether high addresses can be read at all.
        Reply dummy;
        // A nonzero result marks every parameter above 0xFFFF as not read; zero keeps them all.
        if ((int)Session.Buffer.SendAndReceive(new Request(0xA8, new byte[] { 0x00, 0xff, 0x00, 0x00 }), out dummy) != 0)
        {
            InitSplitLogParams();
        }
        else
        {
            InitNonSplitLogParams();
        }
    }

    private void InitNonSplitLogParams()
    {
        isReadable = new bool[Params.Count];
        for (int i = 0; i < Params.Count; i++)
        {
            isReadable[i] = true;
        }
    }

    private void InitSplitLogParams()
    {
        isReadable = new bool[Params.Count];
        for (int i = 0; i < Params.Count; i++)
        {
            isReadable[i] = !IsSplit(Params[i]);
        }
    }

    public override Request[] BuildRequests()
    {
        outIndices = new int[Params.Count];
        outOffsets = new int[Params.Count];

        var results = new List<Request>();
        var resultData = new List<byte>();

        int paramCount = 0;
        int offset = 0;
        int resultIndex = 0;
        for (int i = 0; i < Params.Count; i++)
        {
            if (!isReadable[i])
                continue;

            LogParam cur = Params[i];
            // A repeated address gets no bytes of its own and shares the earlier parameter's
            // request and offset, so both decode the same reply bytes.
            int previous = Params.FindIndex(0, i, p => p.ReadAddress == cur.ReadAddress);
            if (previous != -1)
            {
                outIndices[i] = outIndices[previous];
                outOffsets[i] = outOffsets[previous];
                continue;
            }

            int dataSize = cur.DataSize;
            // With sizes 40 then 4, 40 + 4 = 44 > 43, so the first request closes with 40
            // addresses and the second parameter starts request 1 at offset 0; a parameter is
            // never split across requests.
            if (paramCount + dataSize > internalMaxLogParamCount)
            {
                results.Add(new Request(0xA8, resultData.ToArray()));
                resultIndex++;
                resultData.Clear();
                paramCount = 0;
                offset = 0;
            }

            // Every request's data starts with one 0x00 byte before its addresses.
            if (paramCount == 0)
                resultData.Add(0x00);

            uint addr = cur.ReadAddress;
            // Addresses are written most significant byte first and run consecutively: 0x012345
            // with size 2 adds 01 23 45 01 23 46, and bits above 23 are dropped.
            for (int j = 0; j < dataSize; j++)
            {
                resultData.Add((byte)(addr >> 16));
                resultData.Add((byte)(addr >> 8));
                resultData.Add((byte)addr);
                addr += 1;
            }

            outIndices[i] = resultIndex;
            outOffsets[i] = offset;
            offset += cur.DataSize;
            paramCount += dataSize;
        }

        // Sends the last partly filled request; with no readable parameters no request is built.
        if (paramCount != 0)
        {
            Request result = new Request(0xA8, resultData.ToArray());
            results.Add(result);
        }

        requestCount = results.Count;

        return results.ToArray();
    }

    public override void ParseResponse(Reply[] resultBase, int i0, int i1)
    {
        if (resultBase == null)
            throw new ArgumentNullException(ResourceText.GetString(40608));
        // Zero replies are rejected even when BuildRequests produced no requests.
        if (i1 == 0 || i1 != requestCount)
            throw new ArgumentException(ResourceText.GetString(40602));

        for (int i = 0; i < i1; i++)
        {
            Reply result = resultBase[i0 + i];

            for (int k = 0; k < Params.Count; k++)
            {
                // Parameters not read are never decoded.
                if (isReadable[k] && i == outIndices[k])
                    DecodeValue(k, result.Payload, outOffsets[k], Endian.Big);
            }
        }
    }

    private static bool HasSplitLogParams(IEnumerable<LogParam> logParams)
    {
        foreach (LogParam logParam in logParams)
        {
            if (IsSplit(logParam))
                return true;
        }

        return false;
    }

    private static bool IsSplit(LogParam logParam)
    {
        // Any address needing more than 16 bits, such as 0x00010000, counts as split.
        return logParam.ReadAddress > 0x0000FFFF;
    }
}

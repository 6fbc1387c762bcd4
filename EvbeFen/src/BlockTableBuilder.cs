using System;
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

/// <summary>
/// Plans read requests for the chosen parameters: small values are packed into dynamically defined
/// segments, larger ones are read by their own identifier, and each reply is mapped back to
/// parameter, block and byte offset.
/// </summary>
class BlockTableBuilder : LogSource
{
    const ushort FirstSegmentId = 0xF300;
    const ushort LastSegmentId = 0xF301;
    const int MaxSegmentBytes = 40;
    const int IdentifierBytes = 2;

    Dictionary<ushort, int> selectorSizes;
    int[] blockIndexes;
    int[] blockOffsets;
    Request[] requests;

    public override string[] LookupNames
    {
        get
        {
            return lookupNames;
        }
    }

    readonly string[] lookupNames =
    {
        ParameterNames.NameFor33282
    };

    public BlockTableBuilder(Session session)
        : base(session)
    { 
    }

    public override void Unsubscribe()
    {
        base.Unsubscribe();
        ReadSelectorSizes();
        ClearSegments();
        BuildBlockMap();
    }

    /// <summary>
    /// Assign every parameter to a response block and an offset within it.
    /// Small selectors are packed into dynamically defined segments, two segments per request;
    /// the remaining selectors are read by their own address.
    /// </summary>
    void BuildBlockMap()
    {
        blockIndexes = new int[Params.Count];
        blockOffsets = new int[Params.Count];

        for (int h = 0; h < Params.Count; h++)
        {
            blockIndexes[h] = -1;
        }

        List<Request> assignments = new List<Request>();
        int blockIndex = 0;
        List<ushort> chunkAddrs = new List<ushort>();
        ushort chunkAddr = NextSegmentId();
        int segmentBytes = 0;
        int responseOffset = IdentifierBytes;
        LogParam param;
        ushort selAddr;
        int chunkOffset;
        int selectorSize;

        for (int i = 0; i < Params.Count; i++)
        {
            param = Params[i];
            (selAddr, chunkOffset) = ParseAddress(param);

            // Selectors whose size is unknown or above 5 bytes are not packed here; the second
            // pass reads them with a direct request.
            if (!selectorSizes.TryGetValue(selAddr, out selectorSize) || selectorSize > 5)
            {
                continue;
            }

            // A value that reaches past the end of its selector cannot be picked out of the reply,
            // so planning stops instead of decoding wrong bytes.
            if (selectorSize < chunkOffset + param.DataSize)
            {
                throw new Exception(ResourceText.GetString(33353));
            }

            // A segment holds at most 40 bytes. When the next selector would overflow it, the
            // segment is closed and a fresh identifier is taken.
            if (chunkAddr != 0 && segmentBytes + selectorSize > MaxSegmentBytes)
            {
                chunkAddrs.Add(chunkAddr);
                // Two segments go into one request. Once the second closes, the request is emitted
                // and offsets restart after the first echoed identifier.
                if (chunkAddrs.Count == 2)
                {
                    assignments.Add(CreateMultiReadRequest(chunkAddrs));
                    blockIndex++;
                    chunkAddrs.Clear();
                    responseOffset = IdentifierBytes;
                }
                else
                {
                    // The second segment's data follows its own 2-byte identifier in the same
                    // reply. For example, a first segment of 38 bytes puts the second segment's
                    // data at 2 + 38 + 2 = 42.
                    responseOffset += IdentifierBytes;
                }

                chunkAddr = NextSegmentId();
                segmentBytes = 0;
            }

            // If no identifier is left (0) or the device rejects the definition, the index stays
            // -1 and the second pass gives the parameter a direct read.
            if (chunkAddr != 0 && DefineChunk(chunkAddr, selAddr, 0, selectorSize))
            {
                blockIndexes[i] = blockIndex;
                // The whole selector is copied into the segment, so the value sits at the
                // selector's start in the reply plus its offset within the selector.
                blockOffsets[i] = responseOffset + chunkOffset;
                segmentBytes += selectorSize;
                responseOffset += selectorSize;
            }
        }

        // A segment that received no chunks is not added to any request.
        if (segmentBytes != 0)
        {
            chunkAddrs.Add(chunkAddr);
        }

        if (chunkAddrs.Count != 0)
        {
            assignments.Add(CreateMultiReadRequest(chunkAddrs));
            blockIndex++;
        }

        Dictionary<ushort, int> blockMap = new Dictionary<ushort, int>();

        for (int j = 0; j < Params.Count; j++)
        {
            param = Params[j];
            (selAddr, chunkOffset) = ParseAddress(param);

            // Only parameters still unassigned are handled here, including small ones whose
            // packing failed.
            if (!selectorSizes.ContainsKey(selAddr) || blockIndexes[j] != -1)
            {
                continue;
            }

            // Parameters sharing a selector share one direct read instead of issuing duplicate
            // requests.
            if (blockMap.TryGetValue(selAddr, out int existingBlock))
            {
                blockIndexes[j] = existingBlock;
                // A direct reply starts with the 2-byte echoed identifier, so data begins at 2.
                blockOffsets[j] = IdentifierBytes + chunkOffset;
            }
            else
            {
                blockMap.Add(selAddr, blockIndex);
                blockIndexes[j] = blockIndex;
                blockOffsets[j] = IdentifierBytes + chunkOffset;
                assignments.Add(CreateReadRequest(selAddr));
                blockIndex++;
            }
        }

        requests = assignments.ToArray();
    }

    public override Request[] BuildRequests()
    {
        return requests;
    }

    public override void ParseResponse(Reply[] replies, int start, int count)
    {
        // Block numbers are relative to start, matching the order of the requests array.
        for (int blockOffset = 0; blockOffset < count; blockOffset++)
        {
            Reply downloadBlock = replies[start + blockOffset];

            for (int i = 0; i < Params.Count; i++)
            {
                if (blockOffset == blockIndexes[i])
                {
                    DecodeValue(i, downloadBlock.Payload, blockOffsets[i], Endian.Big);
                }
            }
        }
    }

    /// <summary>
    /// Parse the address and offset of a LogParam
    /// </summary>
    /// <param name="param"></param>
    /// <returns>Address and offset in chunk</returns>
    (ushort, int) ParseAddress(LogParam param)
    {
        ushort addr = (ushort)(param.ReadAddress & 0xFFFF);
        // Bits 16-23 hold a position counted from 3. For example, 0x04F190 gives selector 0xF190
        // at offset 1.
        int offset = (int)((param.ReadAddress & 0xFF0000) >> 16) - 3;

        return (addr, offset);
    }

    /// <summary>
    /// Clear the dynamically defined segments
    /// </summary>
    void ClearSegments()
    {
        /* 
         * 0          Sub function (3 = clear)
         * 1-2        Segment identifier
         */
        byte[] msg = new byte[3];

        msg[0] = 0x03;

        // Both segment identifiers are cleared before BuildBlockMap redefines them.
        for (ushort segmentId = FirstSegmentId; segmentId <= LastSegmentId; segmentId++)
        {
            EndianConverter.WriteUInt16(segmentId, Endian.Big, msg, 1);
            Session.Buffer.Exchange(new Request(0x2C, msg));
        }
    }

    /// <summary>
    /// Find the next unused segment identifier
    /// </summary>
    /// <returns>The next unused segment identifier, or 0 if none is left</returns>
    ushort NextSegmentId()
    {
        // Identifiers already in Session.Words are skipped, and a taken one is recorded there.
        for (ushort i = FirstSegmentId; i <= LastSegmentId; i++)
        {
            if (Session.Words.Contains(i))
            {
                continue;
            }

            Session.Words.Add(i);
            return i;
        }

        return 0;
    }

    void ReadSelectorSizes()
    {
        selectorSizes = new Dictionary<ushort, int>();

        foreach (LogParam param in Params)
        {
            ushort addr = (ushort)(param.ReadAddress & 0xFFFF);

            // Skip if the address associated with the parameter has already been read
            if (selectorSizes.ContainsKey(addr))
            {
                continue;
            }

            // Only selectors that read back successfully get a size, and later steps treat unsized
            // ones as unreadable.
            if (Session.Buffer.ReadWord(addr, out byte[] bytes) != RegisterId.Reg00)
            {
                continue;
            }

            selectorSizes.Add(addr, bytes.Length);
        }
    }

    static Request CreateReadRequest(ushort address)
    {
        return new Request(0x22, EndianConverter.UInt16ToBytes(address, Endian.Big));
    }

    /// <summary>
    /// Generate a read request for several segments
    /// </summary>
    /// <param name="chunkAddrs">Segment identifiers sent to the device</param>
    /// <returns>Read request</returns>
    static Request CreateMultiReadRequest(List<ushort> chunkAddrs)
    {
        byte[] msg = new byte[2 * chunkAddrs.Count];

        for (int i = 0; i < chunkAddrs.Count; i++)
        {
            EndianConverter.WriteUInt16(chunkAddrs[i], Endian.Big, msg, 2 * i);
        }

        return new Request(0x22, msg);
    }

    /// <summary>
    /// Add a chunk to a dynamically defined segment
    /// </summary>
    /// <param name="segmentId">Segment identifier</param>
    /// <param name="sourceAddr">Source address</param>
    /// <param name="sourceOffset">Offset of chunk within source address</param>
    /// <param name="length">Length of chunk</param>
    /// <returns>False on NRC</returns>
    bool DefineChunk(ushort segmentId, ushort sourceAddr, int sourceOffset, int length)
    {
        /* 
         * 0       Sub function (1 = define by identifier)
         * 1-2     Segment identifier
         * 3-4     Source address
         * 5       Chunk position in source
         * 6       Chunk size
         */
        byte[] msg = new byte[7];

        msg[0] = 0x01;

        EndianConverter.WriteUInt16(segmentId, Endian.Big, msg, 1);
        EndianConverter.WriteUInt16(sourceAddr, Endian.Big, msg, 3);

        // The position sent to the device is 1-based, so offset 0 is sent as 1.
        msg[5] = (byte)(1 + sourceOffset);
        msg[6] = (byte)length;

        return Session.Buffer.SendAndReceive(new Request(0x2C, msg), out Reply reply) == RegisterId.Reg00;
    }
}

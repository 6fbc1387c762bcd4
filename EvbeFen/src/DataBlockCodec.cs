using System;
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

internal class DataBlockCodec : LogSource
{
    private const int Reserved = 0x01;
    private readonly string[] names = { ParameterNames.NameFor33283 };
    public override string[] LookupNames => names;

    private int maxBlocks;      // max number of blocks, according to ECU
    private int maxBlockSize;   // max bytes per block, according to ECU
    private int maxParamId;     // highest log param block ID
    private Request[] requests;
    private int[] blockIndex;
    private int[] blockOffset;

    public DataBlockCodec(Session session) : base(session) { }

    public override void Unsubscribe()
    {
        base.Unsubscribe();

        // first get some meta data from frame 0xB2
        ReadBlockInfo();

        // then use that to build the block definitions
        BuildBlocks();
    }

    private void ReadBlockInfo()
    {
        var frame = new Request(
            (byte)0x22,
            new byte[] { 0xB2, 0x00 }
        );

        var result = Session.Buffer.Exchange(frame);

        if (result.Payload.Length != 7)
            throw new ResultException();

        if (result.Payload[0] != 0xB2)
            throw new InvalidLengthException();

        // Payload layout is [0] 0xB2 echo, [2] block count, [3..4] max block size, [5..6] highest
        // ID, both big-endian.
        maxBlocks = result.Payload[2];
        maxBlockSize = EndianConverter.ReadUInt16(result.Payload, EvbeFen.Endian.Big, 3);
        maxParamId = EndianConverter.ReadUInt16(result.Payload, EvbeFen.Endian.Big, 5);

        // maxBlocks is limited to 1..16, so block numbers fit in a byte and 0x10 + b or 0x20 + b
        // stays at or below 0x2F.
        if (maxBlocks <= 0 || maxBlocks > 16
            || maxBlockSize < 4
            || maxParamId == 0)
            throw new Exception(ResourceText.GetString(0x83CF));
    }

    private void BuildBlocks()
    {
        // A param left at -1 never matches a reply index in ParseResponse, so it is never decoded.
        blockIndex = new int[Params.Count];
        blockOffset = new int[Params.Count];

        // initialise id lookup table
        for (var p = 0; p < Params.Count; p++)
            blockIndex[p] = -1;

        var blocks = new List<BlockGroup>();
        var seen = new Dictionary<int, int>();

        for (var p = 0; p < Params.Count; p++)
        {
            var param = Params[p];

            // some codes can only be captured via PIDs, so address may be different
            var id = ((int)param.ReadAddress & 0x0FFF0000) >> 16;
            var size = param.DataSize;

            // IDs beyond what the ECU reports have no bit in the mask, so they are dropped and
            // keep index -1.
            if (id > maxParamId)
                continue;

            // check whether we've already seen this id
            if (seen.TryGetValue(id, out int seenindex))
            {
                // A repeated ID is not requested twice; it shares the first param's block and
                // offset.
                blockIndex[p] = blockIndex[seenindex];
                blockOffset[p] = blockOffset[seenindex];
                continue;
            }

            InsertParam(p, id, size, blocks);
            seen.Add(id, p);
        }

        DefineBlocks(blocks);
        requests = CreateRequests(blocks.Count);
    }

    private void InsertParam(int paramIndex, int id, int size, List<BlockGroup> blocks)
    {
        // note there can be many log params per block, so we search them
        // each time we need to insert, to find a suitable block

        byte index;
        // First fit: the param goes into the earliest block with room, otherwise into a new one.
        for (index = 0x00; index < blocks.Count; index++)
        {
            if (blocks[index].UsedBytes + size <= maxBlockSize)
                break;
        }

        // no suitable block found to insert param into
        if (index == blocks.Count)
            AddBlock(blocks);

        AddToBlock(paramIndex, id, size, index, blocks);
    }

    private byte AddBlock(List<BlockGroup> blocks)
    {
        // ensure we're not exceeding log param block capabilities
        if (blocks.Count == maxBlocks)
            throw new Exception(ResourceText.GetString(0x83AD));

        // start new block
        var index = (byte)blocks.Count;
        var block = new BlockGroup();
        blocks.Add(block);
        return index;
    }

    private void AddToBlock(int paramIndex, int id, int size, byte blockNumber, List<BlockGroup> blocks)
    {
        // validate insertion
        BlockGroup targetBlock = blocks[blockNumber];
        // A single param larger than maxBlockSize fails here even in an empty block.
        if (targetBlock.UsedBytes + size > maxBlockSize)
            throw new Exception(ResourceText.GetString(0x839E));

        // insert param and increase block's size count
        targetBlock.Entries.Add(new BlockEntry()
        {
            Index = paramIndex,
            Address = id,
            Length = size
        });

        targetBlock.UsedBytes = targetBlock.UsedBytes + size;
    }

    private void DefineBlocks(List<BlockGroup> blocks)
    {
        // One bit per ID 0..maxParamId, e.g. maxParamId 20 -> 3 bytes covering IDs 0..23.
        int maskBytes = 1 + (maxParamId / 8);

        for (var b = 0; b < blocks.Count; b++)
        {
            var blk = blocks[b];

            // sort params by ID for tidiness in order
            blk.Entries.Sort(delegate (BlockEntry a, BlockEntry c) {
                return a.Address.CompareTo(c.Address);
            });

            var fra = new byte[2 + maskBytes];
            fra[0] = 0xB2;
            // Define frames use 0x10 + block number; the matching read frames use 0x20 + block
            // number.
            fra[1] = (byte)(0x10 + b);

            // Offset 0 is skipped, so values start at payload byte 1.
            int cur = 1;

            // mark the ids in the bitmask
            foreach (var p in blk.Entries)
            {
                var i = p.Address / 8;
                var j = p.Address % 8;
                // The most significant bit comes first, e.g. ID 11 -> mask byte 1, bit 0x80 >> 3 =
                // 0x10.
                fra[2 + i] |= (byte)(0x80 >> j);
            }

            foreach (var p in blk.Entries)
            {
                // store index into frame and increment with bytes read
                // for next time
                blockIndex[p.Index] = b;
                blockOffset[p.Index] = cur;
                cur += p.Length;
            }

            // Each block is defined on the ECU as soon as it is built, one transfer per block.
            Session.Buffer.Exchange(
                new Request((byte)0x22, fra));
        }
    }

    private Request[] CreateRequests(int count)
    {
        // first two bytes of every frame are 0xB2 and the block counter
        var frames = new Request[count];
        for (byte b = 0x00; b < count; b++)
        {
            var fra = new byte[2];
            fra[0] = 0xB2;
            // Request order matches block order, so reply i belongs to block i.
            fra[1] = (byte)(0x20 + b);

            frames[b] = new Request(
                (byte)0x22, fra);
        }

        return frames;
    }

    public override Request[] BuildRequests() => requests;

    public override void ParseResponse(Reply[] replies, int start, int count)
    {
        // could be multiple params in a frame though
        for (int i = 0; i < count; i++)
        {
            var frame = replies[start + i];

            for (int l = 0; l < Params.Count; l++)
            {
                // i counts from start, so replies must arrive in the same order as the requests.
                if (i != blockIndex[l])
                    continue;

                DecodeValue(l,
                    frame.Payload,
                    blockOffset[l],
                    Endian.Big);
            }
        }
    }

    // for building our block definitions
    private class BlockGroup
    {
        // used to track size in adding more params
        // so we know when to start a new block
        // note we could compute it, but this is faster
        public int UsedBytes;

        public System.Collections.Generic.List<BlockEntry>
            Entries = new System.Collections.Generic.List<BlockEntry>();
    }

    // for sorting inside of blocks
    private struct BlockEntry
    {
        public int Index;      // log param index
        public int Address;    // block ID taken from the address
        public int Length;     // bytes the param takes
    }
}

// generic reader that takes its byte order from the ECU definition
internal class EndianDataCodec : ParameterReader
{
    private readonly EvbeFen.Endian byteOrder;   // endianess (big or little) of response
    private readonly string[] names = { ParameterNames.NameFor37378, ParameterNames.NameFor37410 };
    public override string[] LookupNames => names;

    protected override int AddressStep => 0;
    protected override Endian ByteOrder => byteOrder;

    public EndianDataCodec(Session session) : base(session)
    { 
        // The byte order is fixed when the reader is built, from the session's key provider.
        byteOrder = session.Frame.KeyProvider.Endianness;
    }
}

/*
 * Groups the registers named by the log parameters into batched read requests, then maps each
 * parameter back to its bytes in the replies. On attach, it asks the device which registers exist
 * and how long each register's reply is. BuildRequests packs those registers first-fit into blocks
 * of at most 24 bytes and records a block index and byte offset for each parameter. ParseResponses
 * uses those two arrays to decode each parameter big-endian from its block's reply.
 * AttachToConnection must run before BuildRequests, and BuildRequests before ParseResponses.
 */
using System.Collections.Generic;
using System.Linq;

internal class AddressMapper : LogReaderBase
{
    /// <summary>
    /// Byte budget per block; each register costs one id byte plus its reply size.
    /// </summary>
    private const int MaxBlockSize = 24;
    private Dictionary<byte, int> registerSizes;
    /// <summary>
    /// For each log parameter, the block holding its register, or -1 when the register is
    /// unsupported, so ParseResponses never decodes it.
    /// </summary>
    private int[] blockIndices;
    private int[] blockOffsets;
    public override string[] AllowedReadMethods => allowedReadMethods;
    private readonly string[] allowedReadMethods = new string[] { ErrorMessages.Message33280 };
    public AddressMapper(Message lm) : base(lm) { }
    public override void AttachToConnection()
    {
        base.AttachToConnection();
        LoadRegisterSizes();
    }
    public override Request[] BuildRequests()
    {
        int i;
        byte b;
        int val;
        Dictionary<byte, BlockRef> dictionary = new Dictionary<byte, BlockRef>();
        List<Block> list = new List<Block>();
        blockIndices = new int[base.LogParams.Count];
        for (i = 0; i < base.LogParams.Count; i++)
        {
            blockIndices[i] = -1;
        }

        blockOffsets = new int[base.LogParams.Count];
        for (i = 0; i < base.LogParams.Count; i++)
        {
            EvbeFen.Logging.LogParam logParam = base.LogParams[i];
            b = (byte)(logParam.ReadAddress & 0xFF);
            // Bits 16 to 23 hold a byte position counted from 2, so a value of 2 means the
            // register's first data byte.
            int num = (int)((logParam.ReadAddress & 0xFF0000) >> 16) - 2;
            // A register shared by several parameters is placed only once and its position reused.
            if (dictionary.TryGetValue(b, out var value))
            {
                blockIndices[i] = value.BlockIndex;
                blockOffsets[i] = value.BlockOffset + 1 + num;
            }
            else
            {
                if (registerSizes.TryGetValue(b, out val))
                {
                    // First fit: the earliest existing block with room, otherwise a new block.
                    int num2 = FindBlock(val, list);
                    BlockRef value2;
                    if (num2 != -1)
                    {
                        value2.BlockIndex = num2;
                        value2.BlockOffset = list[num2].Size;
                        list[num2].Size += 1 + val;
                        list[num2].Addresses.Add(b);
                    }
                    else
                    {
                        value2.BlockIndex = list.Count;
                        value2.BlockOffset = 0;
                        Block block = new Block();
                        block.Addresses.Add(b);
                        block.Size = 1 + val;
                        list.Add(block);
                    }

                    blockIndices[i] = value2.BlockIndex;
                    // The offset skips the register's id byte; for example, a register placed at
                    // block offset 5 with a position field of 3 is read from byte 7.
                    blockOffsets[i] = value2.BlockOffset + 1 + num;
                    dictionary.Add(b, value2);
                }
            }
        }

        // One request per block, using command 1 with the block's register ids in placement order.
        return list.Select((Block entry) => new Request(1, entry.Addresses.ToArray())).ToArray();
    }
    /// <summary>
    /// Returns the first block that can still take a register of size tz plus its id byte within
    /// MaxBlockSize, or -1 if none can.
    /// </summary>
    private static int FindBlock(int tz, List<Block> bi)
    {
        for (int i = 0; i < bi.Count; i++)
        {
            if (bi[i].Size + 1 + tz <= MaxBlockSize)
            {
                return i;
            }
        }

        return -1;
    }
    /// <summary>
    /// Reply i of the slice starting at a belongs to block i; every parameter in that block is
    /// decoded at its stored offset.
    /// </summary>
    public override void ParseResponses(Response[] o, int a, int l)
    {
        int i;
        for (i = 0; i < l; i++)
        {
            Response response = o[a + i];
            for (int j = 0; j < base.LogParams.Count; j++)
            {
                if (i == blockIndices[j])
                {
                    DecodeValues(j, response.Data, blockOffsets[j], EvbeFen.Endian.Big);
                }
            }
        }
    }
    private void LoadRegisterSizes()
    {
        byte[] array = default(byte[]);
        IEnumerable<byte> enumerable = GetSupportedRegisters(Connection.Stream);
        registerSizes = new Dictionary<byte, int>();
        foreach (EvbeFen.Logging.LogParam item in base.LogParams)
        {
            byte b = (byte)(item.ReadAddress & 0xFF);
            // Skip registers the device does not report and registers already sized.
            if (!enumerable.Contains(b) || registerSizes.ContainsKey(b))
            {
                continue;
            }

            // A register's size is taken as the length of the device's reply to command 1 with its
            // id.
            array = Connection.Stream.ExchangeByteCommand(1, b);
            int value = array.Length;
            registerSizes.Add(b, value);
        }
    }
    /// <summary>
    /// Each page register (0, 32, ..., 192) answers with a 32-bit big-endian bitmap whose highest
    /// bit marks register page+1 and lowest marks page+32.
    /// </summary>
    private static IEnumerable<byte> GetSupportedRegisters(ProtocolHandler2 bf)
    {
        List<byte> list = new List<byte>();
        list.Add(0);
        for (byte regpage = 0; regpage <= 192; regpage += 32)
        {
            // Register 0 is assumed present; a later page is queried only if the previous bitmap
            // listed it.
            if (!list.Contains(regpage))
            {
                break;
            }

            byte[] array = bf.ExchangeByteCommand(1, regpage);
            uint num = EndianBitConverter.ToUInt32(array, EvbeFen.Endian.Big, 0);
            for (int i = 0; i < 32; i++)
            {
                if (EndianBitConverter.IsBitSet(num, 31 - i))
                {
                    list.Add((byte)(regpage + 1 + i));
                }
            }
        }

        return list;
    }
    /// <summary>
    /// Maps 200 and 201 to fixed values; any other input gives -1.
    /// </summary>
    internal static int ResolveConstant(int xx)
    {
        if (xx == 200)
        {
            return -116;
        }

        if (xx == 201)
        {
            return -119;
        }

        return -1;
    }
    private class Block
    {
        public int Size;
        public List<byte> Addresses = new List<byte>();
    }
    private struct BlockRef
    {
        public int BlockIndex;
        public int BlockOffset;
    }
}

/*
 * Drives a flash session with a control unit over a ProtocolSession. Initialize first runs a key
 * exchange that fills a four-word session key, then checks that the link works. Every command
 * after that goes through Transceive, which pads it, passes it through BlockCipher with that key
 * and wraps it in a SecureRequest. WriteBlocks reads the unit's block table and compares each
 * block's CRC with the image to find changed blocks. It erases those from last to first, writes
 * them in ascending order in MaxBlockSize chunks, then reads the table again and throws if any
 * block still differs.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using EvbeFen;

abstract class EcuFlashBase
{
    /// <summary>
    /// Outer request types that go straight to Channel, unlike the command bytes below, which only
    /// travel inside an encrypted SecureRequest payload.
    /// </summary>
    private const byte IdentityRequest = 0xA1;
    private const byte KeyExchangeRequest = 0xA2;
    private const byte KeyExchangeResponse = 0xA3;
    private const byte SecureRequest = 0xA4;
    private const byte ResetRequest = 0xA5;

    private const byte CheckCommand = 0x01;
    private const byte BlockTableCommand = 0x02;
    private const byte ReadBlockCommand = 0x03;
    private const byte EraseCommand = 0x05;
    private const byte WriteCommand = 0x06;
    private const byte RequestWordsCommand = 0x07;
    private const byte WriteMemoryCommand = 0x08;
    private const byte WriteEncodedCommand = 0x0B;

    protected abstract byte WordMultiplier { get; }
    protected abstract uint WordModulus { get; }
    protected abstract bool UseAlternateKey { get; }
    /// <summary>
    /// Stays null until Initialize succeeds; Transceive refuses to run while it is null.
    /// </summary>
    private ushort[] sessionKey;

    protected ProtocolSession Channel { get { return channel; } }
    private readonly ProtocolSession channel;

    /// <summary>
    /// Chunk length for WriteBlock; subclasses may override it, and every block size must be a
    /// multiple of it.
    /// </summary>
    protected virtual int MaxBlockSize { get { return 1024;  } }
    public int MaxReadLength { get { return 1024; } }
    public int MaxWordCount { get { return 255; } }
    public int MaxDataLength { get { return 255; } }

    protected EcuFlashBase(ProtocolSession session)
    {
        channel = session;
    }

    /// <summary>
    /// Uses Channel directly rather than Transceive, so it works before Initialize. It returns
    /// false on any non-success result and on a payload text mismatch.
    /// </summary>
    public bool CheckIdentity()
    {
        Reply reply;
        var result = Channel.SendAndReceive(new Request(IdentityRequest), out reply);
        if (result != RegisterId.Success) { return false; }
        return Encoding.ASCII.GetString(reply.Payload) == ResourceText.GetString(2719);
    }

    /// <summary>
    /// The key must be stored before VerifyConnection, because its check command goes through
    /// Transceive. On failure the key is cleared again, so later commands throw instead of using an
    /// unverified key.
    /// </summary>
    public virtual bool Initialize()
    {
        ushort[] keys;
        if (!TryLoadKeys(out keys)) { return false; }
        sessionKey = keys;

        var verified = VerifyConnection();
        if (!verified) { sessionKey = null; }

        return verified;
    }

    /// <summary>
    /// Expects a 12-byte challenge holding three big-endian words. Each word goes through
    /// ModularMath.ModularPower with WordMultiplier and WordModulus. Keys 0 and 2 are derived from
    /// the second and third challenge words and truncated to 16 bits. Keys 1 and 3 are random
    /// words, and their ModularPower results are sent back together with the one for the first
    /// challenge word. The key array is handed out before any check, so on a false return it may be
    /// partly filled.
    /// </summary>
    protected bool TryLoadKeys(out ushort[] keys)
    {
        var buffer = new ushort[4];
        keys = buffer;
        while (true)
        {
            byte[] challenge;
            var result = Channel.ReadData(KeyExchangeRequest, out challenge);
            if (result != RegisterId.Success) { return false; }
            if (challenge.Length != 12) { return false; }

            uint first = EndianConverter.ReadUInt32Alt(challenge, Endian.Big, 0);
            uint second = EndianConverter.ReadUInt32Alt(challenge, Endian.Big, 4);
            uint third = EndianConverter.ReadUInt32Alt(challenge, Endian.Big, 8);

            uint answerFirst = ModularMath.ModularPower(WordMultiplier, first, WordModulus);
            keys[0] = (ushort)ModularMath.ModularPower(WordMultiplier, second, WordModulus);

            keys[1] = NextRandomWord();

            uint answerSecond = ModularMath.ModularPower(WordMultiplier, keys[1], WordModulus);
            keys[2] = (ushort)ModularMath.ModularPower(WordMultiplier, third, WordModulus);
            keys[3] = NextRandomWord();

            uint answerThird = ModularMath.ModularPower(WordMultiplier, keys[3], WordModulus);

            byte[] response = new byte[12];
            EndianConverter.WriteUInt32Alt(answerFirst, Endian.Big, response, 0);
            EndianConverter.WriteUInt32Alt(answerSecond, Endian.Big, response, 4);
            EndianConverter.WriteUInt32Alt(answerThird, Endian.Big, response, 8);
            Reply reply;
            if (Channel.SendAndReceive(new Request(KeyExchangeResponse, response), out reply) != RegisterId.Success) { return false; }
            return true;
        }
    }

    /// <summary>
    /// Uses a fresh cryptographic generator for each call; the two bytes are read in machine byte
    /// order.
    /// </summary>
    private static ushort NextRandomWord()
    {
        var bytes = new byte[2];
        using (var random = RandomNumberGenerator.Create())
        {
            random.GetBytes(bytes);
        }
        return BitConverter.ToUInt16(bytes, 0);
    }

    /// <summary>
    /// A protocol failure while sending counts as a failed check instead of propagating.
    /// </summary>
    protected bool VerifyConnection()
    {
        try
        {
            byte[] result = SendCommand(CheckCommand);
            return Encoding.ASCII.GetString(result) == ResourceText.GetString(2708);
        }
        catch (ProtocolException) { return false; }
    }

    /// <summary>
    /// Blocks are tracked as bits of a uint, bit i for table entry i. forceLastBlock adds the final
    /// table entry even when its CRC already matches. With nothing to write, the method returns
    /// before any erase or progress report.
    /// </summary>
    public void WriteBlocks(byte[] data, uint baseAddress, bool forceLastBlock, LogMessageHandler progress = null)
    {
        BlockInfo[] blocks;
        uint changedMask;
        int changedCount;
        int totalBytes;
        FindChangedBlocks(data, baseAddress, out blocks, out changedMask, out changedCount, out totalBytes);
        var lastIndex = blocks.Length - 1;
        var lastBit = 1u << lastIndex;
        if (forceLastBlock && (changedMask & lastBit) == 0)
        {
            changedMask |= lastBit;
            changedCount++;
            totalBytes += blocks[lastIndex].Size;
        }
        if (changedCount == 0)
        {
            return;
        }

        var erasedCount = 0;
        var status = ResourceText.GetString(2703);
        var currentPercentage = 0;
        var prevPercentage = currentPercentage;
        progress?.Invoke(status, currentPercentage);
        // Erase runs from the highest index down. Progress is reported only when the whole
        // percentage changes. For example, with three blocks it reports 33, 66 and 100.
        for (var i = lastIndex; i >= 0; --i)
        {
            if ((changedMask & (1u << i)) == 0) { continue; }
            EraseBlock(i);

            erasedCount += 1;
            currentPercentage = 100 * erasedCount / changedCount;
            if (currentPercentage == prevPercentage) { continue; }
            progress?.Invoke(status, currentPercentage);
            prevPercentage = currentPercentage;
        }

        status = ResourceText.GetString(2673);
        currentPercentage = 0;
        prevPercentage = currentPercentage;
        progress?.Invoke(status, currentPercentage);

        // writtenBytes holds the size of blocks already finished, so the per-block callback can
        // turn its in-block byte count into an overall percentage of totalBytes.
        var writtenBytes = 0;
        for (int i = 0; i < blocks.Length; i++)
        {
            if ((changedMask & (1u << i)) == 0) { continue; }
            var offset = (int)(blocks[i].Start - baseAddress);
            WriteBlock(data, offset, blocks[i], blockProgress =>
            {
                currentPercentage = 100 * (writtenBytes + blockProgress) / totalBytes;
                if (currentPercentage != prevPercentage)
                {
                    progress?.Invoke(status, currentPercentage);
                    prevPercentage = currentPercentage;
                }
            });
            writtenBytes += blocks[i].Size;
        }
        // Re-reads the block table and recomputes the CRCs; any block still differing after the
        // write raises an error.
        FindChangedBlocks(data, baseAddress, out blocks, out changedMask, out changedCount, out totalBytes);
        if (changedCount != 0) { throw new Exception(ResourceText.GetString(2659)); }
    }

    /// <summary>
    /// Request layout: command byte, big-endian 32-bit address, big-endian 16-bit length. Replies
    /// arrive in multiples of four bytes, so a longer reply is trimmed. For example, length 10
    /// returns the first 10 of 12 bytes.
    /// </summary>
    public byte[] BuildReadRequest(uint address, int length)
    {
        if (length > MaxReadLength)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(2646), string.Format(ResourceText.GetString(2639), MaxReadLength));
        }

        byte[] request = new byte[7];
        EndianConverter.WriteUInt32Alt(address, Endian.Big, request, 1);
        EndianConverter.WriteUInt16((ushort)length, Endian.Big, request, 5);
        request[0] = ReadBlockCommand;
        byte[] reply = Transceive(request);
        if (reply.Length < length)
        {
            throw new ProtocolException(ResourceText.GetString(2613));
        }
        if (reply.Length == length)
        {
            return reply;
        }
        return ArrayExtensions.Slice<byte>(reply, 0, length);
    }

    /// <summary>
    /// Request layout: command byte, big-endian 16-bit address, one count byte; the MaxWordCount
    /// limit of 255 keeps the count within that byte. A longer reply is trimmed to count bytes.
    /// </summary>
    public byte[] BuildWriteRequest(ushort address, int count)
    {
        if (count > MaxWordCount)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(2590), string.Format(ResourceText.GetString(2583), MaxWordCount));
        }

        byte[] request = new byte[4];
        EndianConverter.WriteUInt16(address, Endian.Big, request, 1);
        request[3] = (byte)count;
        request[0] = RequestWordsCommand;
        byte[] reply = Transceive(request);
        if (reply.Length < count)
        {
            throw new ProtocolException(ResourceText.GetString(3069));
        }

        if (reply.Length == count)
        {
            return reply;
        }
        return ArrayExtensions.Slice(reply, 0, count);
    }

    public void WriteMemory(byte[] data, ushort address)
    {
        if (data == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(3046));
        }
        if (data.Length > MaxDataLength)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(3046), string.Format(ResourceText.GetString(3037), MaxDataLength));
        }

        // A 4-byte header: command, big-endian address at bytes 1–2, data length at byte 3, which
        // fits because MaxDataLength is 255. The data follows from offset 4. The reply is not
        // checked.
        byte[] request = new byte[4 + data.Length];
        EndianConverter.WriteUInt16(address, Endian.Big, request, 1);
        data.CopyTo(request, 4);
        request[0] = WriteMemoryCommand;
        request[3] = (byte)data.Length;
        Transceive(request);
    }

    /// <summary>
    /// Sent directly on Channel without encryption; the result and reply are ignored.
    /// </summary>
    public void Reset()
    {
        byte[] reply;
        Channel.ReadData(ResetRequest, out reply);
    }

    /// <summary>
    /// ValidateAlignment throws unless the image starts and ends exactly on block boundaries. A
    /// block counts only if it lies wholly inside baseAddress..baseAddress+data.Length and its
    /// stored CRC differs from the CRC of the matching image bytes.
    /// </summary>
    private void FindChangedBlocks(byte[] data, uint baseAddress, out BlockInfo[] blocks, out uint changedMask, out int changedCount, out int totalBytes)
    {
        blocks = ReadBlockTable();
        ValidateAlignment(data, baseAddress, blocks);
        changedMask = 0;
        changedCount = 0;
        totalBytes = 0;

        for (var index = 0; index < blocks.Length; index++)
        {
            var block = blocks[index];
            if (block.Start < baseAddress) { continue; }
            if (block.End > baseAddress + data.Length) { continue; }

            var offset = (int)(block.Start - baseAddress);
            if (ComputeCrc(data, offset, block.Size) == block.Crc) { continue; }

            changedMask |= 1u << index;
            changedCount += 1;
            totalBytes += block.Size;
        }
    }

    /// <summary>
    /// Each 12-byte entry holds big-endian start, end and CRC. An empty table gives zero blocks,
    /// and a length that is not a multiple of 12 is rejected.
    /// </summary>
    private BlockInfo[] ReadBlockTable()
    {
        var table = SendCommand(BlockTableCommand);
        var remainder = table.Length % 12;
        if (remainder != 0)
        {
            throw new ProtocolException(ResourceText.GetString(3011));
        }
        BlockInfo[] blocks = new BlockInfo[table.Length / 12];
        var index = 0;
        while (index < blocks.Length)
        {
            uint start = EndianConverter.ReadUInt32Alt(table, Endian.Big, 12 * index);
            uint end = EndianConverter.ReadUInt32Alt(table, Endian.Big, 12 * index + 4);
            uint crc = EndianConverter.ReadUInt32Alt(table, Endian.Big, 12 * index + 8);
            blocks[index] = new BlockInfo(start, end, crc);
            index++;
        }

        return blocks;
    }

    /// <summary>
    /// Sends the command, the value 1 and the block index as a byte; a nonzero second reply byte
    /// counts as a failed erase.
    /// </summary>
    private void EraseBlock(int index)
    {
        if (Transceive(new byte[] { EraseCommand, 0x1, (byte)index })[1] != 0)
        {
            throw new Exception(ResourceText.GetString(2991));
        }
    }


    /// <summary>
    /// Reports 0 first, then the bytes written so far in this block after each chunk. For example,
    /// a 3072-byte block with 1024-byte chunks reports 0, 1024, 2048 and 3072.
    /// </summary>
    private void WriteBlock(byte[] data, int offset, BlockInfo block, Action<int> progress)
    {
        var chunkSize = MaxBlockSize;
        if ((block.End - block.Start) % chunkSize != 0)
        {
            throw new ArgumentException();
        }
        var lastPacketProgress = 0; 
        progress?.Invoke(lastPacketProgress);

        var address = block.Start;
        while (address < block.End)
        {
            var chunk = ArrayExtensions.Slice(data, offset, chunkSize);
            WriteChunk(chunk, address);

            address += (uint)chunkSize;
            offset += chunkSize;
            lastPacketProgress = (int)(address - block.Start);
            progress?.Invoke(lastPacketProgress);
        }
    }

    /// <summary>
    /// When UseAlternateKey is set, the chunk is encoded by HashCodec.EncodeSimple. The encoded
    /// form is sent under WriteEncodedCommand only if it comes out shorter; otherwise the raw chunk
    /// is sent. Both requests share a 5-byte header: command, then big-endian address.
    /// </summary>
    private void WriteChunk(byte[] chunk, uint address)
    {
        if (ArrayExtensions.ContainsByte(chunk, 0xFF))
        {
            return;
        }

        byte[] request;
        while (true)
        {
            byte[] encoded = null;
            if (UseAlternateKey)
            {
               encoded = HashCodec.EncodeSimple(chunk);
            }

            if (encoded == null || encoded.Length >= chunk.Length)
            {
                request = new byte[5 + chunk.Length];
                EndianConverter.WriteUInt32Alt(address, Endian.Big, request, 1);
                request[0] = WriteCommand;
                chunk.CopyTo(request, 5);
            }
            else
            {
                request = new byte[5 + encoded.Length];
                EndianConverter.WriteUInt32Alt(address, Endian.Big, request, 1);
                request[0] = WriteEncodedCommand;
                encoded.CopyTo(request, 5);
            }

            // The reply must have at least five bytes, and every byte from offset 4 on must be
            // zero, or the write is treated as failed.
            byte[] result = Transceive(request);
            if (result.Length < 5)
            {
                throw new Exception(ResourceText.GetString(2952));
            }

            int index = 4;
            while (index < result.Length)
            {
                if (result[index] != 0)
                {
                    throw new Exception(ResourceText.GetString(2932));
                }
                index++;
            }
            break;
        }
    }

    private byte[] SendCommand(byte command)
    {
        return Transceive(new byte[] { command });
    }

    /// <summary>
    /// The request is zero-padded to a multiple of four before BlockCipher.DecryptBytes is applied
    /// with the session key. For example, a 7-byte read request is sent as 8 bytes. The reply
    /// payload must also be a multiple of four before BlockCipher.EncryptBytes turns it back.
    /// </summary>
    protected virtual byte[] Transceive(byte[] request)
    {
        if (request == null)
        {
            throw new ArgumentNullException();
        }
        if (sessionKey == null)
        {
            throw new InvalidOperationException();
        }

        byte[] dataToSend;
        var remainder = request.Length % 4;
        if (remainder != 0)
        {
            var padding = 4 - remainder;
            dataToSend = new byte[request.Length + padding];
            request.CopyTo(dataToSend, 0);
        }
        else
        {
            dataToSend = request;
        }

        byte[] encrypted = BlockCipher.DecryptBytes(dataToSend, sessionKey, BlockCipher.ByteTableA);
        Reply reply = Channel.Exchange(new Request(SecureRequest, encrypted));
        if ((reply.Payload.Length % 4) != 0)
        {
            throw new ProtocolException(ResourceText.GetString(2897));
        }
        return BlockCipher.EncryptBytes(reply.Payload, sessionKey, BlockCipher.ByteTableA);
    }

    /// <summary>
    /// Sixteen entries, one for each nibble value, used by ComputeCrc.
    /// </summary>
    private static uint[] crcTable = new uint[]
    {
        0x00000000, 0x1DB71064, 0x3B6E20C8, 0x26D930AC, 0x76DC4190, 0x6B6B51F4, 0x4DB26158, 0x5005713C,
        0xEDB88320, 0xF00F9344, 0xD6D6A3E8, 0xCB61B38C, 0x9B64C2B0, 0x86D3D2D4, 0xA00AE278, 0xBDBDF21C
    };

    /// <summary>
    /// Both conditions must hold: some block starts exactly at baseAddress, and some block ends
    /// exactly at baseAddress plus the data length. The two may be different blocks.
    /// </summary>
    private static void ValidateAlignment(byte[] data, uint baseAddress, BlockInfo[] blocks)
    {
        var startFound = false;
        var endFound = false;
        var index = 0;
        var start = baseAddress;
        var end = (uint)(baseAddress + data.Length);
        while (index < blocks.Length)
        {
            if (blocks[index].Start == start)
            {
                startFound = true;
            }
            if (blocks[index].End == end)
            {
                endFound = true;
            }
            index += 1;
        }
        if (startFound || endFound)
        {
            if (startFound && endFound)
            {
                return;
            }
        }
        throw new DataMisalignedException();
    }

    /// <summary>
    /// Starts from all ones, processes each byte as its low nibble and then its high nibble through
    /// the 16-entry table, and inverts the result at the end.
    /// </summary>
    private static uint ComputeCrc(byte[] data, int offset, int length)
    {
        var crc = 0xFFFFFFFF;
        var position = offset;
        var end = offset + length;
        while (position < end)
        {
            var tableIndex = crc ^ data[position];
            crc = (crcTable[tableIndex & 0xF] ^ (crc >> 4));
            tableIndex = crc ^ (uint)(data[position] >> 4);
            crc = (crcTable[tableIndex & 0xF] ^ (crc >> 4));
            position++;
        }
        return ~crc;
    }




    /// <summary>
    /// End is exclusive: the writer loops while address is below End, and alignment compares End
    /// with baseAddress plus the image length.
    /// </summary>
    public struct BlockInfo
    {
        public uint Start { get; }
        public uint End { get; }
        public int Size { get { return (int)(End - Start); } }

        public uint Crc { get; }

        public BlockInfo(uint start, uint end, uint crc)
        {
            this.Start = start;
            this.End = end;
            this.Crc = crc;
        }
    }
}

/*
 * Reads logging parameters out of address blocks that the connection reports once, when the codec
 * is attached. AttachToConnection sends a single block query, turns every reply frame into block
 * descriptors, and then matches each parameter against those blocks to record whether it is
 * present and where its value sits. BuildRequests then sends one request per distinct low address
 * byte and stores, for each parameter, which request and offset hold its value. ParseResponses
 * uses those tables to decode each reply. The calls must run in this order, because each step
 * fills arrays that the next one reads.
 */
using System.Collections.Generic;
using EvbeFen.Logging;

class AddressBlockCodec : LogReaderBase
{
    /// <summary>
    /// Descriptors gathered from the block query; filled by ReadAddressBlocks and read by
    /// MapParamsToBlocks.
    /// </summary>
    private BlockDescriptor[] blocks;
    private bool[] paramPresent;
    private int[] paramBlockOffsets;
    /// <summary>
    /// For each parameter, the index of the request whose reply holds its value, or -1 when no
    /// block contained the parameter.
    /// </summary>
    private int[] requestIndices;
    private int[] valueOffsets;

    public override string[] AllowedReadMethods
    {
        get
        {
            return allowedReadMethods;
        }
    }

    private readonly string[] allowedReadMethods = { ErrorMessages.Message16897 };

    public AddressBlockCodec(Message connection) : base(connection)
    {
    }

    public override void AttachToConnection()
    {
        base.AttachToConnection();

        ReadAddressBlocks();
        // Mapping reads the blocks that were just collected, so it has to follow
        // ReadAddressBlocks.
        MapParamsToBlocks();
    }

    public override Request[] BuildRequests()
    {
        requestIndices = new int[LogParams.Count];
        valueOffsets = new int[LogParams.Count];
        List<Request> requests = new List<Request>();

        for (int i = 0; i < LogParams.Count; ++i)
        {
            if (!paramPresent[i])
            {
                requestIndices[i] = -1;
                continue;
            }

            LogParam param = LogParams[i];
            byte key = (byte)(param.ReadAddress & 0xFF);
            int offset = paramBlockOffsets[i];

            // Parameters that share a low address byte also share one request, so each key is sent
            // only once.
            int existing = requests.FindIndex(request => request.Data[0] == key);
            if (existing != -1)
            {
                requestIndices[i] = existing;
            }
            else
            {
                requestIndices[i] = requests.Count;
                requests.Add(new Request(0x21, new byte[] { key }));
            }

            valueOffsets[i] = offset;
        }

        return requests.ToArray();
    }

    public override void ParseResponses(Response[] responses, int offset, int count)
    {
        for (int i = 0; i < count; ++i)
        {
            Response response = responses[offset + i];

            for (int j = 0; j < LogParams.Count; ++j)
            {
                // Several parameters can point at the same reply, and each one is decoded at its
                // own offset.
                if (requestIndices[j] == i)
                {
                    DecodeValues(j, response.Data, valueOffsets[j], EvbeFen.Endian.Big);
                }
            }
        }
    }

    private void ParseBlockResponse(Response response, List<BlockDescriptor> found)
    {
        byte[] data = response.Data;
        int index = 1;

        // Parsing starts after the frame's first byte; each entry is a header byte, a length byte
        // and then that many payload bytes.
        while (index < data.Length)
        {
            byte header = data[index];
            ++index;
            byte length = data[index];
            ++index;
            byte[] payload = ArrayExtensions.Slice<byte>(data, index, length);
            index += length;

            found.Add(new BlockDescriptor(header, payload));
        }
    }

    private void ReadAddressBlocks()
    {
        List<BlockDescriptor> found = new List<BlockDescriptor>();

        Request request = new Request(0xA8, new byte[] { 1 });
        Connection.Stream.Send(request);

        int previousTimeout = Connection.Stream.ReadTimeout;
        // Frames are read until the stream returns anything other than Fault0, so this shorter
        // timeout limits how long the final wait lasts. The previous timeout is put back
        // afterwards.
        Connection.Stream.ReadTimeout = 1000;

        Response response;
        while (Connection.Stream.ReceiveAnyFrame(out response) == FaultCode.Fault0)
        {
            ParseBlockResponse(response, found);
        }

        Connection.Stream.ReadTimeout = previousTimeout;
        blocks = found.ToArray();
    }

    private void MapParamsToBlocks()
    {
        paramPresent = new bool[LogParams.Count];
        paramBlockOffsets = new int[LogParams.Count];
        BlockDescriptor[] blockList = blocks;

        for (int b = 0; b < blockList.Length; ++b)
        {
            BlockDescriptor block = blockList[b];
            // The offset counts only nonzero payload bytes, giving the value's place among the
            // entries that are present. For payload {5, 0, 7}: h=0 gives position 2 and offset 1,
            // h=1 is skipped, and h=2 gives position 4 and offset 2.
            byte offset = 1;

            for (int h = 0; h < block.payload.Length; ++h)
            {
                if (block.payload[h] == 0)
                {
                    continue;
                }

                int position = 2 + h;
                for (int j = 0; j < LogParams.Count; ++j)
                {
                    LogParam param = LogParams[j];
                    byte key = (byte)(param.ReadAddress & 0xFF);
                    // A parameter matches when its low byte equals the block header and its bits
                    // 16 to 23 equal the position.
                    byte index = (byte)((param.ReadAddress & 0xFF0000) >> 16);

                    if (block.header == key && position == index)
                    {
                        paramPresent[j] = true;
                        paramBlockOffsets[j] = offset;
                    }
                }

                ++offset;
            }
        }
    }

    /// <summary>
    /// One block from the query reply, holding its header byte and raw payload.
    /// </summary>
    private struct BlockDescriptor
    {
        public byte header;
        public byte[] payload;

        public BlockDescriptor(byte header, byte[] payload)
        {
            this.header = header;
            this.payload = payload;
        }
    }
}

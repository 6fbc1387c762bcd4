/*
 * Sets up and reads a real-time log stream in which logged values arrive packed into numbered
 * 8-byte pages. Unsubscribe must run before Start: it checks which parameters can be read, packs
 * them first-fit into up to 16 pages and sends each page's layout as requests. Start opens a
 * ChannelTransport and asks for the pages to be streamed. GetDelay then takes frames from the
 * connection, decodes each value from its page and returns the time elapsed since the first full
 * cycle. Stop ends the stream and drops the transport.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

internal abstract class LogStreamBase : LogSource
{
    /// <summary>
    /// Created in Start and set to null in Stop, so GetDelay and the page start and stop requests
    /// only work between those two calls.
    /// </summary>
    private ProtocolSession m_tcpStream;
    private bool[] m_supportedLogParams;
    /// <summary>
    /// SegmentId at which the last keep-alive request (code 62) was sent.
    /// </summary>
    private uint m_lastAtHeartbeat;
    /// <summary>
    /// SegmentId of the first completed page cycle; later delays are measured from it.
    /// </summary>
    private uint m_totalHearbeatTime;
    private bool m_pidRequestIsActive;
    private bool m_pidRequestSuceeded;
    /// <summary>
    /// Count of pages that hold at least one parameter. Set by ALoggerV1ReadLogParamDetails and
    /// used by StartPidRequests and GetDelay.
    /// </summary>
    private int m_numberOfRequestsPolled;
    /// <summary>
    /// Page number per parameter index, or -1 if the parameter is unsupported.
    /// </summary>
    private int[] m_indexToPidPageId;
    /// <summary>
    /// Despite the name, this holds the value's byte position in the frame payload and is passed to
    /// DecodeValue.
    /// </summary>
    private int[] m_indexToPidByteLength;

    protected abstract uint TxIdentifier { get; }

    protected abstract uint RxIdentifier { get; }

    protected virtual int HeaderOffset
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Bytes of value data a page can hold: an 8-byte frame minus HeaderOffset minus the
    /// page-number byte.
    /// </summary>
    private int ALoggerV1NumberOfMsgPerPidRequest
    {
        get
        {
            return 7 - this.HeaderOffset;
        }
    }

    public override bool IsRealTime
    {
        get
        {
            return true;
        }
    }

    protected LogStreamBase(Session session) : base(session)
    {
    }

    public override void Unsubscribe()
    {
        base.Unsubscribe();
        // Must come first, because the layout step skips parameters whose entry here is false.
        this.ReadSupportedLogParams();
        this.ALoggerV1ReadLogParamDetails();
    }

    public override void Start(IEcuConnection connection)
    {
        this.m_tcpStream = new ChannelTransport(connection, Session.Frame.MaxBufferSize, Session.Frame.MemoryLayout);
        this.m_tcpStream.Connect();
        connection.CheckStatus(Session.Frame.MaxBufferSize);
        connection.TrySetRange(false, TxIdentifier, RxIdentifier);
        this.StartPidRequests();
    }

    public override void GetDelay(IEcuConnection connection, out TimeSpan timeSpanSinceStart)
    {
        // With no pages this is -1, so the loop never returns and throws after the first frame.
        int lastPageId = m_numberOfRequestsPolled - 1;
        int framesRead = 0;
        while (true)
        {
            Segment frame;
            if (!connection.TryDequeueFrame(out frame))
            {
                throw new Exception(ResourceText.GetString(33509));
            }
            if (frame.Payload.Length != 8)
            {
                throw new Exception(ResourceText.GetString(33474));
            }
            framesRead++;

            // The page number sits just after the header bytes.
            int pageId = frame.Payload[HeaderOffset];
            // Decoding is armed only when page 0 is seen, so every cycle that is decoded starts at
            // its first page.
            if (!m_pidRequestIsActive && pageId == 0)
            {
                m_lastAtHeartbeat = frame.SegmentId;
                m_pidRequestIsActive = true;
            }

            if (m_pidRequestIsActive)
            {
                for (int i = 0; i < Params.Count; i++)
                {
                    if (m_indexToPidPageId[i] == pageId)
                    {
                        DecodeValue(i, frame.Payload, m_indexToPidByteLength[i], Endian.Big);
                    }
                }

                // About every 1000 SegmentId units, a keep-alive request is sent to keep the
                // stream open.
                if (frame.SegmentId - m_lastAtHeartbeat > 1000u)
                {
                    m_tcpStream.Send(new Request(62, new byte[1]));
                    m_lastAtHeartbeat = frame.SegmentId;
                }

                // The last page ends a cycle. Elapsed SegmentId units are treated as milliseconds
                // from the first completed cycle.
                if (pageId == lastPageId)
                {
                    if (!m_pidRequestSuceeded)
                    {
                        m_pidRequestSuceeded = true;
                        m_totalHearbeatTime = frame.SegmentId;
                    }
                    uint elapsed = frame.SegmentId - m_totalHearbeatTime;
                    timeSpanSinceStart = TimeSpan.FromMilliseconds(elapsed);
                    return;
                }
            }

            // Allows two full cycles of frames; after that the stream is treated as out of sync.
            if (framesRead > 2 * m_numberOfRequestsPolled)
            {
                throw new Exception(ResourceText.GetString(33448));
            }
        }
    }

    public override void Stop(IEcuConnection connection)
    {
        // The stop request goes over the transport before it is disconnected.
        this.StopPidRequests();
        connection.Start();
        this.m_tcpStream.Disconnect();
        this.m_tcpStream = null;
    }

    private void ReadSupportedLogParams()
    {
        m_supportedLogParams = new bool[Params.Count];
        for (int i = 0; i < Params.Count; i++)
        {
            ushort address = GetPidAddress(Params[i]);
            byte[] data;
            // A ReadWord status of 0 marks the parameter as supported.
            if ((int)Session.Buffer.ReadWord(address, out data) == 0)
            {
                m_supportedLogParams[i] = true;
            }
        }
    }

    private void ALoggerV1ReadLogParamDetails()
    {
        m_indexToPidPageId = new int[Params.Count];
        m_indexToPidByteLength = new int[Params.Count];
        for (int i = 0; i < Params.Count; i++)
        {
            m_indexToPidPageId[i] = -1;
            m_indexToPidByteLength[i] = -1;
        }

        int[] pageFill = new int[16];
        List<Request>[] pageRequests = new List<Request>[16];
        Dictionary<BlockAddress, int> blockToParam = new Dictionary<BlockAddress, int>();

        for (int i = 0; i < Params.Count; i++)
        {
            if (!m_supportedLogParams[i])
            {
                continue;
            }

            LogParam param = Params[i];
            // Parameters with an equal address, size and slot share one block.
            BlockAddress block = new BlockAddress(GetPidAddress(param), GetPidSize(param), param.DataSize);
            int existing = FindBlock(blockToParam, block);
            // A duplicate block reuses the first parameter's page and position and does not add
            // bytes to the page.
            if (existing != -1)
            {
                m_indexToPidPageId[i] = m_indexToPidPageId[existing];
                m_indexToPidByteLength[i] = m_indexToPidByteLength[existing];
                continue;
            }

            // First-fit search. A value larger than one page's capacity fits no page and throws.
            int page = FindFreePage(pageFill, param.DataSize);
            if (page == -1)
            {
                throw new Exception(ResourceText.GetString(33423));
            }
            if (pageRequests[page] == null)
            {
                pageRequests[page] = new List<Request>();
                // Each page's list starts with its page request, so that request is exchanged
                // before the page's entry requests.
                pageRequests[page].Add(CreatePageRequest(page));
            }
            pageRequests[page].Add(CreateEntryRequest(page, block));

            m_indexToPidPageId[i] = page;
            // Example with HeaderOffset 0: a 2-byte value at position 1 and then a 4-byte value at
            // position 3 fill page 0 to 6 bytes. A further 2-byte value would make 8 > 7, so it
            // goes to page 1.
            m_indexToPidByteLength[i] = HeaderOffset + 1 + pageFill[page];
            blockToParam.Add(block, i);
            pageFill[page] += param.DataSize;
        }

        foreach (List<Request> requests in pageRequests)
        {
            if (requests != null)
            {
                foreach (Request request in requests)
                {
                    Session.Buffer.Exchange(request);
                }
            }
        }

        // A page is first used only when every earlier page is non-empty, so the used pages are 0
        // to count-1.
        m_numberOfRequestsPolled = pageRequests.Count(requests => requests != null);
    }

    private int FindFreePage(int[] pageFill, int size)
    {
        for (int i = 0; i < 16; i++)
        {
            if (pageFill[i] + size <= ALoggerV1NumberOfMsgPerPidRequest)
            {
                return i;
            }
        }
        return -1;
    }

    private int FindBlock(Dictionary<BlockAddress, int> blockToParam, BlockAddress block)
    {
        int index;
        if (!blockToParam.TryGetValue(block, out index))
        {
            return -1;
        }
        return index;
    }

    private Request CreatePageRequest(int page)
    {
        return new Request(44, new byte[] { 3, 242, (byte)page });
    }

    private Request CreateEntryRequest(int page, BlockAddress block)
    {
        // The size byte counts one byte more than the block size.
        byte size = (byte)(1 + block.Size);
        byte[] payload = new byte[7];
        payload[0] = 1;
        payload[1] = 242;
        payload[2] = (byte)page;
        EndianConverter.WriteUInt16(block.Address, Endian.Big, payload, 3);
        payload[5] = size;
        payload[6] = (byte)block.Slot;
        return new Request(44, payload);
    }

    /// <summary>
    /// Example: a ReadAddress of 0x051234 gives address 0x1234 and, in GetPidSize, a size of 5 - 3
    /// = 2.
    /// </summary>
    private static ushort GetPidAddress(LogParam param)
    {
        return (ushort)(param.ReadAddress & 0xFFFFu);
    }

    private static ushort GetPidSize(LogParam param)
    {
        ushort size = (ushort)((param.ReadAddress & 0xFF0000u) >> 16);
        if (size < 3)
        {
            throw new Exception(ResourceText.GetString(33388));
        }
        return (ushort)(size - 3);
    }

    private void StartPidRequests()
    {
        // Asks for pages 0 to n-1 and resets the arming flags that GetDelay uses.
        byte[] payload = new byte[1 + m_numberOfRequestsPolled];
        payload[0] = 3;
        for (int i = 0; i < m_numberOfRequestsPolled; i++)
        {
            payload[1 + i] = (byte)i;
        }
        m_pidRequestIsActive = false;
        m_pidRequestSuceeded = false;
        m_tcpStream.Exchange(new Request(42, payload));
    }

    private void StopPidRequests()
    {
        Reply reply;
        m_tcpStream.SendAndReceive(new Request(42, new byte[] { 4 }), out reply);
    }

    /// <summary>
    /// Used as a dictionary key through the default value equality of structs, which compares all
    /// three fields.
    /// </summary>
    private struct BlockAddress
    {
        public ushort Address;
        public int Size;
        public int Slot;

        public BlockAddress(ushort address, int size, int slot)
        {
            Address = address;
            Size = size;
            Slot = slot;
        }
    }
}

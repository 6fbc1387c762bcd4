/*
 * Plans the polling requests for the log parameters and records, for each parameter, which
 * response and which byte offset hold its value. AttachToConnection must run before the other
 * methods. It reads each distinct identifier once to learn its data length, then asks identifier
 * 0xB101 for the page limits, then groups identifiers into defined pages fetched by page number or
 * into plain multi-identifier reads. BuildRequests returns the cached array, and ParseResponses
 * decodes each parameter from the response at its recorded request index.
 */
#nullable disable
using System.Collections.Generic;

using EvbeFen;
using EvbeFen.Logging;

// Logging via dynamically defined identifier pages, falling back to multi-identifier reads
class ParamPageBuilder : LogReaderBase
{
    public override string[] AllowedReadMethods { get; } = new string[] { ErrorMessages.Message37380 };
    /// <summary>
    /// A plain read request is closed once it holds this many identifiers.
    /// </summary>
    private const int MaxIdentifiersPerRequest = 8;
    private IReadOnlyDictionary<ushort, int> mPidLengthMap;
    private bool mDynamicSupported;
    private int mDynamicMaxIdentifiers;
    private int mDynamicPageCount;
    /// <summary>
    /// For each parameter, the index in mRequests of the request whose response carries its value.
    /// </summary>
    private int[] mParamRequestIdx;
    /// <summary>
    /// For each parameter, the byte offset of its value within that response's data.
    /// </summary>
    private int[] mParamOffsets;
    private Request[] mRequests;

    public ParamPageBuilder(Message connection)
        : base(connection)
    {
    }

    public override void AttachToConnection()
    {
        base.AttachToConnection();
        ReadDynamicConfig();
        BuildPollingRequests();
    }

    public override Request[] BuildRequests()
    {
        return mRequests;
    }

    public override void ParseResponses(Response[] responses, int start, int count)
    {
        for (int i = 0; i < count; ++i)
        {
            Response response = responses[start + i];

            for (int j = 0; j < LogParams.Count; ++j)
            {
                // i counts from start, so responses must arrive in the same order as mRequests.
                if (mParamRequestIdx[j] != i)
                    continue;

                DecodeValues(j, response.Data, mParamOffsets[j], Endian.Big);
            }
        }
    }

    private void ReadDynamicConfig()
    {
        mPidLengthMap = BuildPidLengthMap();

        Request request = new Request(0x22, new byte[] { 0xb1, 0x01 });
        Response response;
        // Any fault is taken as meaning dynamic pages are unavailable, and all identifiers then go
        // into plain reads.
        if (Connection.Stream.SendRequest(request, out response) != FaultCode.None)
        {
            mDynamicSupported = false;
            return;
        }

        byte[] data = response.Data;
        if (data.Length != 2)
            throw new UnexpectedResponseException();
        // Byte 0 is the number of identifiers per page and byte 1 is the number of pages.
        mDynamicMaxIdentifiers = data[0];
        mDynamicPageCount = data[1];
        mDynamicSupported = true;
    }

    private IReadOnlyDictionary<ushort, int> BuildPidLengthMap()
    {
        Dictionary<ushort, int> ret = new Dictionary<ushort, int>();

        foreach (LogParam lp in LogParams)
        {
            ushort pidAddr = (ushort)(lp.ReadAddress & 0xffff);
            if (ret.ContainsKey(pidAddr))
                continue;

            // The data length comes from a live read of the identifier.
            byte[] data = Connection.Stream.ReadIdentifier(pidAddr);
            int pidLen = data.Length;

            ret.Add(pidAddr, pidLen);
        }

        return ret;
    }

    private void BuildPollingRequests()
    {
        mParamRequestIdx = new int[LogParams.Count];
        mParamOffsets = new int[LogParams.Count];
        List<Request> requests = new List<Request>();
        List<ushort> pids = new List<ushort>();
        Dictionary<ushort, ParamSlot> slots = new Dictionary<ushort, ParamSlot>();
        int requestIdx = 0;
        // offset is where the next identifier's data begins in the response. It is 2 for the first
        // identifier; plain reads add 2 bytes per later identifier on top of its data length,
        // while pages pack the data back to back.
        int offset = 2;
        int page = 0;

        for (int j = 0; j < LogParams.Count; ++j)
        {
            LogParam param = LogParams[j];
            ushort pidAddr = (ushort)(param.ReadAddress & 0xffff);
            // Bits 16 to 23 hold the position within the identifier's data plus 3. For example,
            // ReadAddress 0x05F40C gives identifier 0xF40C at offset 2.
            byte byteOffset = (byte)((param.ReadAddress & 0xff0000) >> 16);
            byteOffset -= 3;

            ParamSlot slot;
            // Parameters that share an identifier reuse the placement recorded for its first
            // occurrence.
            if (slots.TryGetValue(pidAddr, out slot))
            {
                mParamRequestIdx[j] = slot.StartOffset;
                mParamOffsets[j] = slot.ByteLength + byteOffset;
                continue;
            }

            slot = new ParamSlot();
            slot.StartOffset = requestIdx;
            slot.ByteLength = offset;
            slots.Add(pidAddr, slot);
            mParamRequestIdx[j] = slot.StartOffset;
            mParamOffsets[j] = slot.ByteLength + byteOffset;

            // Pages are used while any remain undefined. For example, with 4 identifiers per page
            // and 2 pages, identifiers 1 to 4 fill page 0, 5 to 8 fill page 1, and later ones go
            // into plain reads.
            if (mDynamicSupported && page < mDynamicPageCount)
            {
                pids.Add(pidAddr);
                // The identifier that fills the page closes it, so its length is never added
                // before offset resets.
                if (pids.Count < mDynamicMaxIdentifiers)
                {
                    offset += mPidLengthMap[pidAddr];
                    continue;
                }

                DefineDynamicPage(page, pids);
                requests.Add(MakeFetchRequest(page));
                page++;
                pids.Clear();
                requestIdx++;
                offset = 2;
            }
            else
            {
                pids.Add(pidAddr);
                if (pids.Count >= MaxIdentifiersPerRequest)
                {
                    requests.Add(MakeReadRequest(pids));
                    pids.Clear();
                    requestIdx++;
                    offset = 2;
                }
                else
                {
                    offset += 2 + mPidLengthMap[pidAddr];
                }
            }
        }

        // Leftover identifiers form one last request, which is a page if a page is still free.
        if (pids.Count != 0)
        {
            if (mDynamicSupported && page < mDynamicPageCount)
            {
                DefineDynamicPage(page, pids);
                requests.Add(MakeFetchRequest(page));
            }
            else
            {
                requests.Add(MakeReadRequest(pids));
            }
        }

        mRequests = requests.ToArray();
    }

    /// <summary>
    /// Sends the page definition at once: byte 0x30 plus the page number, then the identifiers in
    /// big-endian order. For example, page 1 with 0xF40C gives B1 31 F4 0C.
    /// </summary>
    private void DefineDynamicPage(int page, List<ushort> pids)
    {
        byte[] data = new byte[2 + 2 * pids.Count];
        data[0] = 0xb1;
        data[1] = (byte)(0x30 + page);
        for (int i = 0; i < pids.Count; i++)
        {
            EndianBitConverter.WriteUInt16(pids[i], Endian.Big, data, 2 + 2 * i);
        }
        Connection.Stream.Send(new Request(0x22, data));
    }

    /// <summary>
    /// Page n is fetched by reading 0xB1 followed by 0x40 plus n.
    /// </summary>
    private Request MakeFetchRequest(int page)
    {
        byte[] data = new byte[] { 0xb1, (byte)(0x40 + page) };
        return new Request(0x22, data);
    }

    /// <summary>
    /// The identifiers are listed big-endian with no header. For example, 0xF40C and 0xF40D give F4
    /// 0C F4 0D.
    /// </summary>
    private Request MakeReadRequest(List<ushort> pids)
    {
        byte[] data = new byte[2 * pids.Count];
        for (int i = 0; i < pids.Count; i++)
        {
            EndianBitConverter.WriteUInt16(pids[i], Endian.Big, data, 2 * i);
        }
        return new Request(0x22, data);
    }

    /// <summary>
    /// StartOffset stores the request index, and ByteLength stores the data offset of an
    /// identifier's first placement.
    /// </summary>
    private struct ParamSlot
    {
        public int StartOffset;
        public int ByteLength;
    }
}

/*
 * Groups log values into read requests by address. BuildRequests makes one request per distinct
 * read address and records, for each value, which request carries its data. ParseResponses then
 * decodes every value whose request matches a response's position, as big-endian. BuildRequests
 * must run before ParseResponses, since it fills the per-value arrays. Subclasses change only the
 * frame layout, through BuildFrame.
 */
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

internal class AddressedFrameReader : LogReaderBase
{
    /// <summary>
    /// Per value, the index of the request (and so of the response) that carries its data.
    /// </summary>
    private int[] requestIndices;

    /// <summary>
    /// Per value, the byte offset into its response. It is always 0, because each request starts at
    /// that value's own address.
    /// </summary>
    private int[] valueOffsets;

    public override string[] AllowedReadMethods
    {
        get
        {
            return allowedReadMethods;
        }
    }

    private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message515 };

    public AddressedFrameReader(Message connection)
        : base(connection)
    {
    }

    public override Request[] BuildRequests()
    {
        requestIndices = new int[LogParams.Count];
        valueOffsets = new int[LogParams.Count];
        List<Request> list = new List<Request>();
        for (int i = 0; i < LogParams.Count; i++)
        {
            LogParam logParam = LogParams[i];
            uint readAddress = logParam.ReadAddress;
            int dataSize = logParam.DataSize;
            // An earlier value with the same address reuses that request. Otherwise a new request
            // is appended at index list.Count, so the third distinct address gets index 2.
            int requestIndex = FindRequest(i, readAddress);
            if (requestIndex == -1)
            {
                requestIndex = list.Count;
                list.Add(BuildFrame(readAddress, dataSize));
            }
            requestIndices[i] = requestIndex;
            valueOffsets[i] = 0;
        }
        return list.ToArray();
    }

    public override void ParseResponses(Response[] responses, int start, int count)
    {
        // Response i of the window from start to start + count is paired with request i. Responses
        // must therefore arrive in request order.
        for (int i = 0; i < count; i++)
        {
            Response response = responses[start + i];
            for (int j = 0; j < LogParams.Count; j++)
            {
                if (requestIndices[j] == i)
                {
                    DecodeValues(j, response.Data, valueOffsets[j], Endian.Big);
                }
            }
        }
    }

    /// <summary>
    /// The frame is the low 24 bits of the address, big-endian, then one size byte. Address
    /// 0x12345678 with size 4 gives 34 56 78 04.
    /// </summary>
    protected virtual Request BuildFrame(uint address, int dataSize)
    {
        byte[] frame = new byte[4];
        frame[0] = (byte)(address >> 16);
        frame[1] = (byte)(address >> 8);
        frame[2] = (byte)address;
        frame[3] = (byte)dataSize;
        return new Request(35, frame);
    }

    /// <summary>
    /// Only values before the current one are scanned, because only they have request indices
    /// assigned.
    /// </summary>
    private int FindRequest(int count, uint address)
    {
        for (int i = 0; i < count; i++)
        {
            // Compares the full address with those of the values before this one, whose requests
            // are already built (the payload also holds the size, laid out by BuildFrame).
            if (LogParams[i].ReadAddress == address)
            {
                return requestIndices[i];
            }
        }
        return -1;
    }
}

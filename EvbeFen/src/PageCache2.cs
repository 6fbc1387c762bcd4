/*
 * Reads log parameters by grouping them into page requests. Each ReadAddress holds a 16-bit page
 * in bits 8–23 and a byte offset in bits 0–7. On attach, every page is probed with a type-34
 * request, and parameters whose probe fails are disabled. BuildRequests emits one request per
 * distinct enabled page and records, for each parameter, its request index and response offset.
 * ParseResponses depends on those arrays, so the call order is AttachToConnection, then
 * BuildRequests, then ParseResponses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class PageCache2 : LogReaderBase
{
    private bool[] paramEnabled;

    private int[] requestIndex;

    private int[] dataOffset;

    public override string[] AllowedReadMethods => allowedReadMethods;

    private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message25089 };

    public PageCache2(Message message)
        : base(message)
    {
    }

    public override void AttachToConnection()
    {
        base.AttachToConnection();
        ProbeParams();
    }

    private void ProbeParams()
    {
        paramEnabled = new bool[LogParams.Count];
        for (int i = 0; i < LogParams.Count; i++)
        {
            // The probe sends the page as two big-endian bytes; for example, ReadAddress 0x123456
            // yields page 0x1234, sent as 0x12 0x34.
            Request request = new Request(34, EndianBitConverter.GetBytes((ushort)((LogParams[i].ReadAddress & 0xFFFF00u) >> 8), EvbeFen.Endian.Big));
            FaultCode result = Connection.Stream.SendRequest(request, out var _);
            // A parameter is enabled only when the probe returns Fault0; the probe's response body
            // is discarded.
            paramEnabled[i] = result == FaultCode.Fault0;
        }
    }

    public override Request[] BuildRequests()
    {
        requestIndex = new int[LogParams.Count];
        dataOffset = new int[LogParams.Count];
        List<Request> list = new List<Request>();
        Dictionary<ushort, int> dictionary = new Dictionary<ushort, int>();
        for (int i = 0; i < LogParams.Count; i++)
        {
            if (!paramEnabled[i])
            {
                // -1 never equals a response index, so ParseResponses skips this parameter.
                requestIndex[i] = -1;
                continue;
            }
            EvbeFen.Logging.LogParam logParam = LogParams[i];
            byte b = (byte)(logParam.ReadAddress & 0xFFu);
            ushort val = (ushort)((logParam.ReadAddress & 0xFFFF00u) >> 8);
            // Parameters on the same page reuse the earlier request, so each page is read once per
            // cycle.
            int val2 = FindRequestIndex(list, val);
            // The offset into the response data is 7 plus the low address byte; for example, a low
            // byte of 0x56 (86) gives offset 93.
            dataOffset[i] = 7 + b;
            if (val2 < 0)
            {
                val2 = list.Count;
                Request item = new Request(34, EndianBitConverter.GetBytes(val, EvbeFen.Endian.Big));
                dataOffset[i] = 7 + b;
                dictionary[val] = val2;
                list.Add(item);
                requestIndex[i] = val2;
            }
            if (val2 >= 0)
            {
                requestIndex[i] = val2;
            }
        }
        return list.ToArray();
    }

    public override void ParseResponses(Response[] responses, int offset, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Response response = responses[offset + i];
            for (int j = 0; j < LogParams.Count; j++)
            {
                // Assumes responses[offset + i] answers the i-th request in the array returned by
                // BuildRequests.
                if (requestIndex[j] == i)
                {
                    DecodeValues(j, response.Data, dataOffset[j], EvbeFen.Endian.Big);
                }
            }
        }
    }

    /// <summary>
    /// A linear scan that compares the first two big-endian bytes of each request's data with the
    /// page; it returns -1 when no request matches.
    /// </summary>
    private int FindRequestIndex(List<Request> requests, ushort address)
    {
        for (int i = 0; i < requests.Count; i++)
        {
            Request request = requests[i];
            if (EndianBitConverter.ToUInt16(request.Data, EvbeFen.Endian.Big, 0) == address)
            {
                return i;
            }
        }
        return -1;
    }
}

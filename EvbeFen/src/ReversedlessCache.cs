/*
 * Reads log parameters whose ReadAddress holds a 16-bit slot in bits 0–15 and an offset byte in
 * bits 16–23. AttachToConnection either probes each slot, when IsAlternate is true, or enables
 * every parameter. BuildRequests then groups the enabled parameters so that each distinct slot
 * gets one type-34 request, and it records per parameter the request index and data offset.
 * ParseResponses decodes each parameter from its matching response using the Endianness hook, so
 * BuildRequests must run before it. Subclasses adjust behaviour through IsAlternate, ElementSize
 * and Endianness.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class ReversedlessCache : LogReaderBase
{
    private bool[] paramEnabled;

    private int[] requestIndex;

    private int[] dataOffset;

    public override string[] AllowedReadMethods => allowedReadMethods;

    /// <summary>
    /// When true, AttachToConnection probes each slot on the connection instead of enabling all
    /// parameters.
    /// </summary>
    protected virtual bool IsAlternate => false;

    /// <summary>
    /// Subtracted from the offset byte in BuildRequests to form the decode offset.
    /// </summary>
    protected virtual int ElementSize => 1;

    protected virtual EvbeFen.Endian Endianness => EvbeFen.Endian.Big;

    private readonly string[] allowedReadMethods = new string[]
    {
    ErrorMessages.Message514,
    ErrorMessages.Message4609,
    ErrorMessages.Message4625,
    ErrorMessages.Message4657,
    ErrorMessages.Message16898
    };

    public ReversedlessCache(Message message)
        : base(message)
    {
    }

    public override void AttachToConnection()
    {
        base.AttachToConnection();
        if (IsAlternate)
        {
            ProbeParams();
        }
        else
        {
            EnableAllParams();
        }
    }

    private void ProbeParams()
    {
        paramEnabled = new bool[LogParams.Count];
        for (int i = 0; i < LogParams.Count; i++)
        {
            EvbeFen.Logging.LogParam logParam = LogParams[i];
            // The slot is the low 16 bits; for example, ReadAddress 0x051234 gives slot 0x1234.
            ushort slot = (ushort)(logParam.ReadAddress & 0xFFFF);
            Request cmd = new Request(34, EndianBitConverter.GetBytes(slot, EvbeFen.Endian.Big));
            FaultCode result = Connection.Stream.SendRequest(cmd, out var _);
            // A parameter is enabled only if its probe returns Fault0.
            paramEnabled[i] = result == FaultCode.Fault0;
        }
    }

    private void EnableAllParams()
    {
        paramEnabled = new bool[LogParams.Count];
        for (int i = 0; i < LogParams.Count; i++)
        {
            paramEnabled[i] = true;
        }
    }

    public override Request[] BuildRequests()
    {
        requestIndex = new int[LogParams.Count];
        dataOffset = new int[LogParams.Count];
        List<Request> list = new List<Request>();
        for (int i = 0; i < LogParams.Count; i++)
        {
            if (paramEnabled[i])
            {
                EvbeFen.Logging.LogParam logParam = LogParams[i];
                ushort val = (ushort)(logParam.ReadAddress & 0xFFFF);
                int val2 = FindRequestIndex(list, val);
                // Worked example: ReadAddress 0x051234 gives offset byte 5, which becomes 4 with
                // ElementSize 1. Byte arithmetic wraps, so an offset byte smaller than ElementSize
                // turns into a large value (0 becomes 255).
                byte b = (byte)((logParam.ReadAddress & 0xFF0000u) >> 16);
                b = (byte)(b - ElementSize);
                if (val2 == -1)
                {
                    val2 = list.Count;
                    List<Request> list2 = list;
                    // The request data is the slot's high byte followed by its low byte, which is
                    // the big-endian layout FindRequestIndex reads back.
                    Request item = new Request(34, new byte[2]
                    {
                (byte)(val >> 8),
                (byte)val
                    });
                    list2.Add(item);
                }
                requestIndex[i] = val2;
                dataOffset[i] = b;
            }
            else
            {
                // -1 never matches a response index, so disabled parameters are never decoded.
                requestIndex[i] = -1;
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
                // Assumes responses[offset + i] answers the i-th request built by BuildRequests.
                if (requestIndex[j] != i)
                {
                    continue;
                }
                DecodeValues(j, response.Data, dataOffset[j], Endianness);
            }
        }
    }

    /// <summary>
    /// A linear scan over the requests built so far that returns -1 when no request carries this
    /// slot.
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

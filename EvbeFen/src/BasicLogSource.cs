/*
 * Turns the registered log parameters into read requests, one per distinct read address, and
 * writes decoded readings back from the replies. ParseResponse relies on the parameter-to-request
 * map filled by BuildRequests, so it must follow that call with the same parameter list. Frame
 * layout is left to BuildFrame, which subclasses may override.
 */
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;
internal class BasicLogSource : LogSource
{
    private int[] frameIndices;

    private int[] offsets;

    private readonly string[] names = new string[1] { ParameterNames.NameFor515 };

    public override string[] LookupNames => names;

    public BasicLogSource(Session session)
        : base(session)
    {
    }

    public override Request[] BuildRequests()
    {
        // Both maps are rebuilt on each call and sized to the current parameter count.
        frameIndices = new int[Params.Count];
        offsets = new int[Params.Count];
        List<Request> list = new List<Request>();
        for (int i = 0; i < Params.Count; i++)
        {
            LogParam logParam = Params[i];
            uint address = logParam.ReadAddress;
            int size = logParam.DataSize;
            // Parameters that share an address reuse the earlier request instead of adding
            // another.
            int index = FindRequest(i, address);
            if (index == -1)
            {
                index = list.Count;
                list.Add(BuildFrame(address, size));
            }
            frameIndices[i] = index;
            offsets[i] = 0;
        }
        return list.ToArray();
    }

    public override void ParseResponse(Reply[] replies, int start, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Reply reply = replies[start + i];
            for (int m = 0; m < Params.Count; m++)
            {
                // i counts from zero within the window, so replies[start + i] must answer request
                // i; with start 5, reply 5 feeds the parameters mapped to request 0.
                if (frameIndices[m] == i)
                {
                    DecodeValue(m, reply.Payload, offsets[m], Endian.Big);
                }
            }
        }
    }

    protected virtual Request BuildFrame(uint address, int size)
    {
        byte[] array = new byte[4];
        // Packs the low 24 bits of the address big-endian, then the low byte of the size: address
        // 0x123456 with size 2 gives 12 34 56 02.
        array[0] = (byte)(address >> 16);
        array[1] = (byte)(address >> 8);
        array[2] = (byte)address;
        array[3] = (byte)size;
        return new Request(35, array);
    }

    private int FindRequest(int count, uint address)
    {
        for (int i = 0; i < count; i++)
        {
            // Compares the full address with those of the parameters before this one, whose
            // requests are already built (the data also holds the size, laid out by BuildFrame).
            if (Params[i].ReadAddress == address)
            {
                return frameIndices[i];
            }
        }
        return -1;
    }
}

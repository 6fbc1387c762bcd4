/*
 * Reads each log parameter through its own request, whose single data byte is the low byte of the
 * parameter's address, and decodes the replies in request order.
 */
using EvbeFen;
using EvbeFen.Logging;

class PageReadCommand : LogSource
{
    private int[] radixValues;

    protected virtual byte HeaderByte
    {
        get
        {
            return 0x01;
        }
    }

    public override string[] LookupNames
    {
        get
        {
            return new string[]
            {
                ParameterNames.NameFor512,
            };
        }
    }

    public PageReadCommand(Session session)
        : base(session)
    {
    }

    public override Request[] BuildRequests()
    {
        byte address0;
        byte address2;

        // Filled here and read by ParseResponse, so BuildRequests must run first.
        radixValues = new int[Params.Count];
        Request[] data = new Request[Params.Count];
        for (int i = 0; i < Params.Count; i++)
        {
            LogParam p = Params[i];
            
            address2 = (byte)(p.ReadAddress & 0x000000FF);
            // Example: ReadAddress 0x00030042 gives data byte 0x42 and stored value 0x03 + 1 = 4;
            // a third byte of 0xFF wraps to 0.
            address0 = (byte)((p.ReadAddress & 0x00FF0000) >> 16);
            address0++;

            data[i] = new Request(HeaderByte, new byte[] { address2 });
            radixValues[i] = address0;
        }
        return data;
    }

    public override void ParseResponse(Reply[] resultBase, int i0, int i1)
    {
        for (int i = 0; i < i1; i++)
        {
            Reply result = resultBase[i0 + i];
            
            DecodeValue(i, result.Payload, radixValues[i], Endian.Big);
        }
    }
}

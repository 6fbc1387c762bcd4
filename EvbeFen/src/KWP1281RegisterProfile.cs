/*
 * Builds and reads logging requests for parameters addressed by their ReadAddress value.
 * WordAddressCodec turns a 16-bit address and a bank byte into request payloads for its base
 * class. SingleByteCodec sends one request per parameter carrying the low address byte, and
 * decodes reply i into parameter i at an offset taken from bits 16 to 23. ExtendedByteCodec reuses
 * all of this with a different opcode and a different allowed read method.
 */
using EvbeFen.Logging;

class WordAddressCodec : LogRequestBuilderBase
{
    public override string[] AllowedReadMethods
    {
        get
        {
            return allowedReadMethods;
        }
    }

    private readonly string[] allowedReadMethods =
    {
        ErrorMessages.Message16913,
    };

    public WordAddressCodec(Message connection) : base(connection)
    {
    }

    protected override byte[] GetAddressRequest(ushort address)
    {
        // The payload is a leading 1 followed by the address, high byte first.
        return new byte[]
        {
            1,
            (byte)(address >> 8),
            (byte)address
        };
    }

    protected override byte[] GetParamRequest(LogParam param)
    {
        ushort address = (ushort)(param.ReadAddress & 0xFFFF);
        byte bank = (byte)((param.ReadAddress & 0xFF0000) >> 16);
        byte size = (byte)param.DataSize;
        // Byte arithmetic wraps, so bank values 0 and 1 become 254 and 255. For ReadAddress
        // 0x031234 and DataSize 2, the payload is {0x12, 0x34, 0x01, 0x02}.
        bank -= 2;

        return new byte[]
        {
            (byte)(address >> 8),
            (byte)address,
            bank,
            size
        };
    }
}

class SingleByteCodec : LogReaderBase
{
    private int[] valueOffsets;

    protected virtual byte OpcodeByte
    {
        get
        {
            return opcodeByte;
        }
    }

    public override string[] AllowedReadMethods
    {
        get
        {
            return allowedReadMethods;
        }
    }

    private readonly byte opcodeByte = 1;

    private readonly string[] allowedReadMethods =
    {
        ErrorMessages.Message512,
    };

    public SingleByteCodec(Message connection) : base(connection)
    {
    }

    public override Request[] BuildRequests()
    {
        valueOffsets = new int[LogParams.Count];
        Request[] requests = new Request[LogParams.Count];

        for (int i = 0; i < LogParams.Count; ++i)
        {
            LogParam param = LogParams[i];
            byte address = (byte)(param.ReadAddress & 0xFF);
            byte position = (byte)((param.ReadAddress & 0xFF0000) >> 16);
            // The value offset is one past bits 16 to 23 of the address; because position is a
            // byte, 255 wraps to 0.
            ++position;

            requests[i] = new Request(OpcodeByte, new byte[] { address });
            valueOffsets[i] = position;
        }

        return requests;
    }

    public override void ParseResponses(Response[] responses, int offset, int count)
    {
        for (int i = 0; i < count; ++i)
        {
            Response response = responses[offset + i];
            int index = i;

            // Reply i belongs to parameter i because BuildRequests emits exactly one request per
            // parameter, in list order.
            DecodeValues(index, response.Data, valueOffsets[index], EvbeFen.Endian.Big);
        }
    }
}

class ExtendedByteCodec : SingleByteCodec
{
    /// <summary>
    /// Replaces the opcode used by the inherited BuildRequests; the base class's private field
    /// keeps its own value of 1.
    /// </summary>
    protected override byte OpcodeByte
    {
        get
        {
            return opcodeByte;
        }
    }

    public override string[] AllowedReadMethods
    {
        get
        {
            return allowedReadMethods;
        }
    }

    private readonly byte opcodeByte = 6;

    private readonly string[] allowedReadMethods =
    {
        ErrorMessages.Message516,
    };

    public ExtendedByteCodec(Message connection) : base(connection)
    {
    }
}

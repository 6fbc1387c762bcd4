/*
 * Auxiliary module profile that inherits its transfer, protocol and checksum choices from
 * EcuProfileBase3 and adds only strings, its type and its own identifier pair.
 */
using EvbeFen;

internal class AuxEcuProfileB : EcuProfileBase3
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(51484);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(51582);
        }
    }

    public override EcuType EcuType
    {
        get
        {
            return EcuType.Aux;
        }
    }

    public override string ModelCode
    {
        get
        {
            return StringTable.GetString(51204);
        }
    }

    public override bool IsDiagnosticOnly
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Context is ignored and a new object is built per call: request 1988, response 1996, the
    /// usual gap of 8.
    /// </summary>
    public override AddressRange2 CreateMemoryRange(ReadContext context)
    {
        return new AddressRange2
        {
            UseExtendedRequestId = false,
            UseExtendedResponseId = false,
            RequestId = 1988U,
            ResponseId = 1996U
        };
    }
}

/*
 * Auxiliary module profile that leaves transfer, protocol and checksum choices to EcuProfileBase3
 * and fills in strings, type and identifiers.
 */
using EvbeFen;

internal class AuxEcuProfileE : EcuProfileBase3
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(52958);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(52944);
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
            return StringTable.GetString(52929);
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
    /// Context is never read and a fresh range is returned: request 1953, response 1961, keeping
    /// the gap of 8.
    /// </summary>
    public override AddressRange2 CreateMemoryRange(ReadContext context)
    {
        return new AddressRange2
        {
            UseExtendedRequestId = false,
            UseExtendedResponseId = false,
            RequestId = 1953U,
            ResponseId = 1961U
        };
    }
}

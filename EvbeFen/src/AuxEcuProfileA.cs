/*
 * Auxiliary module profile that takes download, upload, the Extended protocol and the Auxiliary
 * checksum category from EcuProfileBase3, and supplies only its names, type and identifier pair.
 */
using EvbeFen;

internal class AuxEcuProfileA : EcuProfileBase3
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(50392);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(50377);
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
            return StringTable.GetString(50425);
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
    /// Returns a fresh range on each call without reading context: request 1920, response 1928,
    /// which is 8 higher.
    /// </summary>
    public override AddressRange2 CreateMemoryRange(ReadContext context)
    {
        return new AddressRange2
        {
            UseExtendedRequestId = false,
            UseExtendedResponseId = false,
            RequestId = 1920U,
            ResponseId = 1928U
        };
    }
}

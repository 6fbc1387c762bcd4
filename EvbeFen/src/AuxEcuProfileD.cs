/*
 * Auxiliary module profile relying on EcuProfileBase3 for transfer, protocol and checksum
 * settings, adding just names, type and identifiers.
 */
using EvbeFen;

internal class AuxEcuProfileD : EcuProfileBase3
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(52844);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(52894);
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
            return StringTable.GetString(52898);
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
    /// Builds a new range per call and ignores context; request 1878 with response 1886, again 8
    /// apart.
    /// </summary>
    public override AddressRange2 CreateMemoryRange(ReadContext context)
    {
        return new AddressRange2
        {
            UseExtendedRequestId = false,
            UseExtendedResponseId = false,
            RequestId = 1878U,
            ResponseId = 1886U
        };
    }
}

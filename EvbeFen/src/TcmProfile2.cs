/*
 * Tcm module profile built on EcuProfileBase3 that keeps the base's download and upload support.
 * It overrides three of the base's choices: the Chassis checksum category, the Standard protocol
 * and its own style settings.
 */
using EvbeFen;

internal class TcmProfile2 : EcuProfileBase3
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(52514);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(52630);
        }
    }

    public override EcuType EcuType
    {
        get
        {
            return EcuType.Tcm;
        }
    }

    public override string ModelCode
    {
        get
        {
            return StringTable.GetString(52366);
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
    /// New range per call with context unused: request 2017 and response 2025, each one above the
    /// engine pair 2016/2024.
    /// </summary>
    public override AddressRange2 CreateMemoryRange(ReadContext context)
    {
        return new AddressRange2
        {
            UseExtendedRequestId = false,
            UseExtendedResponseId = false,
            RequestId = 2017U,
            ResponseId = 2025U
        };
    }

    public override ProfileCategory ChecksumMethod
    {
        get
        {
            return ProfileCategory.Chassis;
        }
    }

    /// <summary>
    /// Standard here instead of the Extended protocol EcuProfileBase3 gives the other module
    /// profiles.
    /// </summary>
    public override ProtocolType ProtocolKind
    {
        get
        {
            return ProtocolType.Standard;
        }
    }

    public override StyleSettings AddressSettings
    {
        get
        {
            return this.addressSettings;
        }
    }

    /// <summary>
    /// Only Opacity 176 is set. IsVisible is left to the StyleSettings default, unlike the base and
    /// AbsEcuProfile2, which set it to true.
    /// </summary>
    private readonly StyleSettings addressSettings = new StyleSettings
    {
        Opacity = (byte)176U
    };
}

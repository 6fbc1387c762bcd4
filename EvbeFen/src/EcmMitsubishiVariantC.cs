/*
 * Matches variant B in every setting except its two text ids: checksum Stage3 and RequestKind.Read
 * on the shared abstract base.
 */
using EvbeFen;

internal class EcmMitsubishiVariantC : EcmMitsubishiBaseDefinition
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35627);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35600);
        }
    }

    /// <summary>
    /// Stage3, as in variant B and EcmDefinitionBase.
    /// </summary>
    public override Stage ChecksumScheme
    {
        get
        {
            return Stage.Stage3;
        }
    }

    public override RequestKind AccessMode
    {
        get
        {
            return RequestKind.Read;
        }
    }
}

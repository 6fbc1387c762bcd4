/*
 * Sets display texts, checksum Stage3 and RequestKind.Read on the abstract base.
 */
using EvbeFen;

internal class EcmMitsubishiVariantB : EcmMitsubishiBaseDefinition
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35672);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35649);
        }
    }

    /// <summary>
    /// Variants B and C share these values and differ only in their text ids; variant A uses
    /// Stage6.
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

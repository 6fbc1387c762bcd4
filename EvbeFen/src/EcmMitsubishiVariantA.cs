/*
 * Sets display texts and the two values the abstract base leaves open: checksum Stage6 and
 * RequestKind.Read.
 */
using EvbeFen;

internal class EcmMitsubishiVariantA : EcmMitsubishiBaseDefinition
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35721);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35710);
        }
    }

    /// <summary>
    /// Stage6 sets this variant apart; variants B and C use Stage3.
    /// </summary>
    public override Stage ChecksumScheme
    {
        get
        {
            return Stage.Stage6;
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

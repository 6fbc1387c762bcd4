/*
 * This profile reads its name, title and code from ResourceText by fixed keys, and its constructor
 * adds a single EcmSignedVariantB module, so every instance starts with it.
 */
namespace DrareTo.Droid;

internal class GroupOne : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(17259);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(17240);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(17227);
        }
    }

    public GroupOne()
    {
        AddModule(new EcmSignedVariantB());
    }
}

/*
 * An EcuProfile whose name, title and code each come from ResourceText by a fixed key, and whose
 * constructor registers one EcmVariantC module before the profile is returned.
 */
namespace DrareTo.Droid;

internal class GroupTwo : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(17222);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(17207);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(17190);
        }
    }

    public GroupTwo()
    {
        AddModule(new EcmVariantC());
    }
}

/*
 * Name, title and code are each looked up in ResourceText by a fixed numeric key, and the
 * constructor adds one EcmMitsubishiVariantA module, so each new profile already holds it.
 */
namespace DrareTo.Droid;

internal class GroupTen : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16865);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16851);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16831);
        }
    }

    public GroupTen()
    {
        AddModule(new EcmMitsubishiVariantA());
    }
}

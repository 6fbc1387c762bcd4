/*
 * This profile looks up its name, title and code in ResourceText by fixed keys, and its
 * constructor adds one EcmMitsubishiVariantC module, present on every instance from construction
 * onward.
 */
namespace DrareTo.Droid;

internal class GroupTwelve : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16749);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16735);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16699);
        }
    }

    public GroupTwelve()
    {
        AddModule(new EcmMitsubishiVariantC());
    }
}

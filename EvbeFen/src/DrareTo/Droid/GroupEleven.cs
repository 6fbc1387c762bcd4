/*
 * An EcuProfile whose name, title and code each come from ResourceText by a fixed numeric key, and
 * whose constructor registers one EcmMitsubishiVariantB module before any caller receives the
 * profile.
 */
namespace DrareTo.Droid;

internal class GroupEleven : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16815);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16785);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16765);
        }
    }

    public GroupEleven()
    {
        AddModule(new EcmMitsubishiVariantB());
    }
}

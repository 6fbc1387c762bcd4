/*
 * This profile overrides name, title and code to fetch strings from ResourceText by fixed keys on
 * every read, and adds no module of its own.
 */
namespace DrareTo.Droid;

internal class GroupThirteen : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16683);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16670);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16647);
        }
    }
}

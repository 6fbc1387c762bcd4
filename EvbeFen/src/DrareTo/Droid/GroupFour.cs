/*
 * A profile with no modules of its own whose name, title and code getters each call ResourceText
 * with a fixed numeric key on every access.
 */
namespace DrareTo.Droid;

internal class GroupFour : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16620);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16602);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16586);
        }
    }
}

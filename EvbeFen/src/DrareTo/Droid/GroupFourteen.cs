/*
 * Overrides the profile name, title and code so that each read looks up its string in ResourceText
 * by a constant key; no module is added.
 */
namespace DrareTo.Droid;

internal class GroupFourteen : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(18153);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(18140);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(18117);
        }
    }
}

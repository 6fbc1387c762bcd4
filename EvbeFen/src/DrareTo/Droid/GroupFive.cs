/*
 * Each of the three profile text properties calls ResourceText.GetString with a fixed numeric key
 * on every read, and no module is added here.
 */
namespace DrareTo.Droid;

internal class GroupFive : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16583);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16562);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16547);
        }
    }
}

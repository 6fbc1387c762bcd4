/*
 * An EcuProfile with no modules added here, whose name, title and code are each looked up in
 * ResourceText by a fixed key on every read.
 */
namespace DrareTo.Droid;

internal class GroupNine : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16414);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16387);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16887);
        }
    }
}

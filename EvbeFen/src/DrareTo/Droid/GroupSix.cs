/*
 * The name, title and code getters each call ResourceText.GetString with a constant key rather
 * than caching, and this profile adds no modules of its own.
 */
namespace DrareTo.Droid;

internal class GroupSix : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16541);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16523);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16506);
        }
    }
}

/*
 * A profile whose three text properties each return a ResourceText string for a fixed numeric key,
 * computed on every access, with no module added here.
 */
namespace DrareTo.Droid;

internal class GroupSeven : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16500);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16485);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16469);
        }
    }
}

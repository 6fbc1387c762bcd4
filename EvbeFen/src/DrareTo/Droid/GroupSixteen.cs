/*
 * An EcuProfile whose name, title and code each resolve through ResourceText by a fixed numeric
 * key on each read; it registers no module itself.
 */
namespace DrareTo.Droid;

internal class GroupSixteen : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(18052);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(18037);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(18016);
        }
    }
}

/*
 * An EcuProfile that adds no modules itself and whose three text properties each call ResourceText
 * with a fixed numeric key every time they are read.
 */
namespace DrareTo.Droid;

internal class GroupThree : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(17173);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(17155);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16627);
        }
    }
}

/*
 * This profile exposes name, title and code strings, each fetched from ResourceText with its own
 * fixed key, and registers no module of its own.
 */
namespace DrareTo.Droid;

internal class GroupFifteen : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(18103);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(18084);
        }
    }

    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(18071);
        }
    }
}

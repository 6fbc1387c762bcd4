namespace DrareTo.Droid;

/// <summary>
/// Profile giving localized texts only; without AddModule calls its module set stays empty.
/// </summary>
internal class GroupEight : EcuProfile
{
    public override string ProfileName
    {
        get
        {
            return ResourceText.GetString(16453);
        }
    }

    public override string ProfileTitle
    {
        get
        {
            return ResourceText.GetString(16436);
        }
    }

    /// <summary>
    /// Each property re-reads the resource on every get, so nothing here is cached per instance.
    /// </summary>
    public override string ProfileCode
    {
        get
        {
            return ResourceText.GetString(16422);
        }
    }
}

using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

/// <summary>
/// Keeps every setting of DrabetixEcmPrimary, including its log parameter file, and changes only the
/// two names shown.
/// </summary>
internal class DrabetixEcmPrimaryVariant : DrabetixEcmPrimary
{
    public override string DisplayName => ResourceText.GetString(45285);
    public override string ShortName => ResourceText.GetString(45268);
}

/// <summary>
/// The diagnostic profile.
/// </summary>
internal class DiagnosticProfile : EcuProfile
{
    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    public override string ProfileName => ResourceText.GetString(17392);

    /// <summary>
    /// Gets the title of the profile.
    /// </summary>
    public override string ProfileTitle => ResourceText.GetString(17376);

    /// <summary>
    /// Gets the code of the profile.
    /// </summary>
    public override string ProfileCode => ResourceText.GetString(17365);

    /// <summary>
    /// Initialises a new instance of the <see cref="DiagnosticProfile" /> class.
    /// </summary>
    public DiagnosticProfile()
    {
        // A single module is registered, so Modules always has a length of 1 for this profile.
        this.AddModule(new HondaPrimaryDefinition());
    }
}

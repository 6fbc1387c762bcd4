/// <summary>
/// The tuning profile.
/// </summary>
internal class TuningProfile : EcuProfile
{
    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    public override string ProfileName => ResourceText.GetString(17345);

    /// <summary>
    /// Gets the title of the profile.
    /// </summary>
    public override string ProfileTitle => ResourceText.GetString(17329);

    /// <summary>
    /// Gets the code of the profile.
    /// </summary>
    public override string ProfileCode => ResourceText.GetString(17314);

    /// <summary>
    /// Initialises a new instance of the <see cref="TuningProfile" /> class.
    /// </summary>
    public TuningProfile()
    {
        // A single module is registered, so Modules always has a length of 1 for this profile.
        this.AddModule(new HondaSecondaryDefinition());
    }
}

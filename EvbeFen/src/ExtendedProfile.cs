/// <summary>
/// The extended profile.
/// </summary>
internal class ExtendedProfile : EcuProfile
{
    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    public override string ProfileName => ResourceText.GetString(17310);

    /// <summary>
    /// Gets the title of the profile.
    /// </summary>
    public override string ProfileTitle => ResourceText.GetString(17292);

    /// <summary>
    /// Gets the code of the profile.
    /// </summary>
    public override string ProfileCode => ResourceText.GetString(17276);

    /// <summary>
    /// Initialises a new instance of the <see cref="ExtendedProfile" /> class.
    /// </summary>
    public ExtendedProfile()
    {
        // The first module added here wins in FindModule if a later one reports the same EcuType.
        this.AddModule(new EcmVariantA());
        this.AddModule(new AbsModuleDefinition());
        this.AddModule(new AuxModuleThree());
        this.AddModule(new AuxEcuDefinition());
        this.AddModule(new AuxDefinitionC2());
        // Six modules are registered in total, and their add order is kept in the Modules array.
        this.AddModule(new AuxDefinitionB2());
    }
}

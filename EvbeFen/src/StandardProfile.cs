/// <summary>
/// The standard profile.
/// </summary>
internal class StandardProfile : EcuProfile
{
    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    public override string ProfileName => ResourceText.GetString(17014);

    /// <summary>
    /// Gets the title of the profile.
    /// </summary>
    public override string ProfileTitle => ResourceText.GetString(16997);

    /// <summary>
    /// Gets the code of the profile.
    /// </summary>
    public override string ProfileCode => ResourceText.GetString(16979);

    /// <summary>
    /// Initialises a new instance of the <see cref="StandardProfile" /> class.
    /// </summary>
    public StandardProfile()
    {
        // Add order fixes the order of Modules, and it decides which module FindModule returns if
        // several share an EcuType.
        this.AddModule(new EcmDefinition());
        this.AddModule(new AbsDefinition());
        this.AddModule(new AuxDefinitionA());
        this.AddModule(new AuxDefinitionB());
        this.AddModule(new AuxDefinitionC());
        this.AddModule(new AuxDefinitionD());
        // Seven modules are registered in total, and the base class leaves IsReadOnly at false for
        // this profile.
        this.AddModule(new AuxModuleDefinition());
    }
}

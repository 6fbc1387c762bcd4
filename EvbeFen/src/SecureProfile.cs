/// <summary>
/// The secure profile.
/// </summary>
internal class SecureProfile : EcuProfile
{
    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    public override string ProfileName => ResourceText.GetString(16935);

    /// <summary>
    /// Gets the title of the profile.
    /// </summary>
    public override string ProfileTitle => ResourceText.GetString(16919);

    /// <summary>
    /// Gets the code of the profile.
    /// </summary>
    public override string ProfileCode => ResourceText.GetString(17400);

    /// <summary>
    /// Gets a value indicating whether the profile is read-only.
    /// </summary>
    public override bool IsReadOnly => true;

    /// <summary>
    /// Initialises a new instance of the <see cref="SecureProfile" /> class.
    /// </summary>
    public SecureProfile()
    {
        // This single module is the only one FindModule can find, so lookups for any other EcuType
        // return null.
        this.AddModule(new EcmLayoutDefinition());
    }
}

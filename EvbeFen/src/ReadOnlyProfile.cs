/// <summary>
/// The read-only profile.
/// </summary>
internal class ReadOnlyProfile : EcuProfile
{
    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    public override string ProfileName => ResourceText.GetString(16961);

    /// <summary>
    /// Gets the title of the profile.
    /// </summary>
    public override string ProfileTitle => ResourceText.GetString(16959);

    /// <summary>
    /// Gets the code of the profile.
    /// </summary>
    public override string ProfileCode => ResourceText.GetString(16943);

    /// <summary>
    /// Gets a value indicating whether the profile is read-only.
    /// </summary>
    public override bool IsReadOnly => true;

    /// <summary>
    /// Initialises a new instance of the <see cref="ReadOnlyProfile" /> class.
    /// </summary>
    public ReadOnlyProfile()
    {
        // Only one module is registered. Ecm or Tcm returns null for whichever type this
        // definition does not report.
        this.AddModule(new StandardEcmDefinition());
    }
}

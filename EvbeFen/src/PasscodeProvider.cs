internal partial class PasscodeProvider : IStringMapper
{
    /// <summary>
    /// Returns whatever the settings lookup yields for this interface name.
    /// </summary>
    public string MapName(string name)
    {
        return settings.PasscodeForInterface(name);
    }
}

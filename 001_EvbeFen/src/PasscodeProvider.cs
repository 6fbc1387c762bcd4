/// <summary>
/// Maps an interface name to its passcode by asking the settings, so the result depends entirely on
/// SettingsBase.PasscodeForInterface.
/// </summary>
internal class PasscodeProvider : IStringMapper
{
    private readonly EvbeFen.App.SettingsBase settings;
    public PasscodeProvider(EvbeFen.App.SettingsBase settings)
    {
        this.settings = settings;
    }
    public string MapName(string name)
    {
        return settings.PasscodeForInterface(name);
    }
}

/// <summary>
/// Maps an interface name to its stored passcode, taken from settings on each call.
/// </summary>
internal partial class PasscodeProvider : IStringTranslator
{
	private readonly EvbeFen.App.SettingsBase settings;

	public PasscodeProvider(EvbeFen.App.SettingsBase settings)
	{
		this.settings = settings;
	}

	public string Translate(string interfaceName)
	{
		return settings.PasscodeForInterface(interfaceName);
	}
}

using System;

/// <summary>
/// General settings error carrying only a message.
/// </summary>
internal class SettingsException : Exception
{
	public SettingsException(string message)
		: base(message)
	{
	}
}

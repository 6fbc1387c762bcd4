using System;

/// <summary>
/// Base type for failures while loading settings; can wrap the underlying cause.
/// </summary>
internal class SettingsLoadException : Exception
{
	public SettingsLoadException(string message)
		: base(message)
	{
	}

	public SettingsLoadException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}

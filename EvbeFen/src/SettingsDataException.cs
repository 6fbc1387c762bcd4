using System;

/// <summary>
/// Loading failure caused by bad data; byte overloads put the raw data into the message.
/// </summary>
internal class SettingsDataException : SettingsLoadException
{
	public SettingsDataException(string message)
		: base(message)
	{
	}

	public SettingsDataException(string message, Exception innerException)
		: base(message, innerException)
	{
	}

	public SettingsDataException(byte[] data)
		: base(FormatMessage(data))
	{
	}

	public SettingsDataException(byte[] data, Exception innerException)
		: base(FormatMessage(data), innerException)
	{
	}

	private static string FormatMessage(byte[] data)
	{
		// Bytes become space-separated hex pairs, so {0x1A, 0x2B} gives "1A 2B".
		string arg = BitConverter.ToString(data).Replace('-', ' ');
		return ResourceText.GetString(8682) + arg;
	}
}

/*
 * Session error that takes its title from a string-table entry chosen by numeric id.
 */
using System.Text;

internal class ConfigurationError : SessionError
{
	public ConfigurationError(IEcuSession session, EcuProvider provider) : base(session, provider)
	{
		SetTitle(StringTable.GetString(1540));
	}
}

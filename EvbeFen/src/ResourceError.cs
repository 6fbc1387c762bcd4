/*
 * Session error that gets its title from the string table by numeric id.
 */
using System.Text;

internal class ResourceError : SessionError
{
	public ResourceError(IEcuSession session, EcuProvider provider) : base(session, provider)
	{
		SetTitle(StringTable.GetString(1619));
	}
}

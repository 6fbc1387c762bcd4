/*
 * Typed session error that copies the provider's TcmEntry, then sets its title from the string
 * table.
 */
using System.Text;

internal class TypedConfigurationError : TypedSessionError
{
	public TypedConfigurationError(IEcuSession session, EcuProvider provider) : base(session, provider)
	{
		TcmEntry = provider.TcmEntry;
		SetTitle(StringTable.GetString(1583));
	}
}

/*
 * Honda ECM whose behaviour comes from HondaEcmBase. It adds only resource-backed names and an
 * enabled transfer layout with its own Timeout and MaxSize.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class HondaPrimaryDefinition: HondaEcmBase
{
	public override string DisplayName => ResourceText.GetString(34445);
	public override string ShortName => ResourceText.GetString(34419);
	public override TransferOptions MemoryLayout => memoryLayout;
	/// <summary>
	/// Enabled, unlike the non-Honda layouts, but still unauthenticated. These values pair with the
	/// ones in HondaSecondaryDefinition.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = true,
		IsAuthenticated = false,
		Timeout = 416944369U,
		MaxSize = 417001744U
	};
}

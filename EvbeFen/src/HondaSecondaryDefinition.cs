/*
 * Second Honda ECM on HondaEcmBase. It supplies only its names and an enabled, unauthenticated
 * memory layout.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class HondaSecondaryDefinition: HondaEcmBase
{
	public override string DisplayName => ResourceText.GetString(34392);
	public override string ShortName => ResourceText.GetString(34382);
	public override TransferOptions MemoryLayout => memoryLayout;
	/// <summary>
	/// Compared with HondaPrimaryDefinition, Timeout is 256 higher (416944625 vs 416944369) and
	/// MaxSize is 1 higher (417001745 vs 417001744).
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = true,
		IsAuthenticated = false,
		Timeout = 416944625U,
		MaxSize = 417001745U
	};
}

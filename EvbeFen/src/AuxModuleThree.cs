/*
 * Auxiliary module variant on NonDumpableBase. It declares Aux type, no seed-key requirement and
 * resource-backed names, and hands out a single disabled transfer layout through MemoryLayout.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class AuxModuleThree: NonDumpableBase
{
	public override string DisplayName => ResourceText.GetString(34264);
	public override string ShortName => ResourceText.GetString(34258);
	public override EcuType EcuType => EcuType.Aux;
	public override string FamilyName => ResourceText.GetString(34252);
	public override bool RequiresSeedKey => false;
	public override TransferOptions MemoryLayout => memoryLayout;


	/// <summary>
	/// Disabled and unauthenticated, as in the other auxiliary definitions. Only Timeout and
	/// MaxSize vary, and the instance is reused for every MemoryLayout read.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 1840U,
		MaxSize = 1848U
	};
}

/*
 * Auxiliary module variant on NonDumpableBase, read-capable but not flashable. It needs no seed
 * key and returns resource-backed names plus its own disabled transfer layout.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class AuxModuleFour: NonDumpableBase
{
	public override string DisplayName => ResourceText.GetString(34240);
	public override string ShortName => ResourceText.GetString(34237);
	public override EcuType EcuType => EcuType.Aux;
	public override string FamilyName => ResourceText.GetString(34230);
	public override bool RequiresSeedKey => false;
	public override TransferOptions MemoryLayout => memoryLayout;


	/// <summary>
	/// Shared by every MemoryLayout read. It is disabled and unauthenticated like the other
	/// auxiliary layouts and differs from them only in Timeout and MaxSize.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 1830U,
		MaxSize = 1838U
	};
}

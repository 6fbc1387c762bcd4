/*
 * Defines an auxiliary module on ExtendedEcuDefinition instead of NonDumpableBase, so flash,
 * data-read and seed-key settings come from that base. It supplies resource-backed names and a
 * disabled transfer layout.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class AuxModuleDefinition: ExtendedEcuDefinition
{
	public override string DisplayName => ResourceText.GetString(33168);
	public override string ShortName => ResourceText.GetString(33162);
	public override EcuType EcuType => EcuType.Aux;
	public override string FamilyName => ResourceText.GetString(33125);
	public override TransferOptions MemoryLayout => memoryLayout;
	/// <summary>
	/// A single disabled, unauthenticated layout instance that MemoryLayout returns on every read.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 1943U,
		MaxSize = 1951U
	};
}

/*
 * Describes an ABS module as a non-dumpable ECU definition. Its names come from ResourceText by
 * numeric id, no seed-key handshake is required, and MemoryLayout exposes a fixed transfer layout
 * flagged as disabled.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class AbsModuleDefinition: NonDumpableBase
{
	public override string DisplayName => ResourceText.GetString(34814);
	public override string ShortName => ResourceText.GetString(34792);
	public override EcuType EcuType => EcuType.Abs;
	public override string FamilyName => ResourceText.GetString(34786);
	public override bool RequiresSeedKey => false;
	public override TransferOptions MemoryLayout => memoryLayout;


	/// <summary>
	/// Created once per instance, and MemoryLayout returns this same object on every read.
	/// IsEnabled is false, so the Timeout and MaxSize values are carried but marked off.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 1888U,
		MaxSize = 1896U
	};
}

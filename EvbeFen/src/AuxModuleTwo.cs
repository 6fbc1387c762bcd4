/*
 * Auxiliary module variant deriving from NonDumpableBase, so it can be read but not flashed. It
 * skips the seed-key step and supplies resource-backed names with a disabled layout.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class AuxModuleTwo: NonDumpableBase
{
	public override string DisplayName => ResourceText.GetString(34762);
	public override string ShortName => ResourceText.GetString(34756);
	public override EcuType EcuType => EcuType.Aux;
	public override string FamilyName => ResourceText.GetString(34750);
	public override bool RequiresSeedKey => false;
	public override TransferOptions MemoryLayout => memoryLayout;


	/// <summary>
	/// One readonly layout per instance, returned by MemoryLayout. It is disabled and
	/// unauthenticated, and only its Timeout and MaxSize are specific to this module.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 1844U,
		MaxSize = 1852U
	};
}

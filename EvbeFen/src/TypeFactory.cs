/*
 * Maps connection-type names to implementation types and creates instances on request. A USB table
 * and a Bluetooth table are filled once in the static constructor, with each key taken from
 * StringTable.GetString by a numeric id. Create looks a name up in the USB table first and the
 * Bluetooth table second, then builds the matching type by reflection. GetRegisteredNames reports
 * the USB keys only. After construction the shown code only reads the tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Android.Hardware.Usb;
using Java.Lang;
using Android.Content;
using Android.Util;
using Android.OS;
using Android.Hardware;

static class TypeFactory
{
	/// <summary>
	/// Name-to-type table for USB connections; readonly, so the reference is assigned only in the
	/// static constructor.
	/// </summary>
	private static readonly Dictionary<string, Type> _UsbConnectionTypesLUT = null;
	/// <summary>
	/// Name-to-type table for Bluetooth connections, which Create consults only after the USB table
	/// misses.
	/// </summary>
	private static readonly Dictionary<string, Type> _BluetoothConnectionTypesLUT = null;

	/// <summary>
	/// Runs once before the first use of any member, so both tables are filled before Create or
	/// GetRegisteredNames reads them. If two keys in one table resolve to equal strings, the
	/// initializer's Add throws and the type fails to initialize.
	/// </summary>
	static TypeFactory()
	{
		// Keys are resolved through StringTable.GetString when the type initializes. Each value
		// must have a public parameterless constructor for Activator.CreateInstance in Create to
		// build it.
		_UsbConnectionTypesLUT = new Dictionary<string, Type>()
		{
			{ StringTable.GetString(42098), typeof(StepBatched) },
			{ StringTable.GetString(42085), typeof(StepQueued) },
			{ StringTable.GetString(42136), typeof(OpcodeTableNine) },
			{ StringTable.GetString(42121), typeof(OpcodeTableOne) },
			{ StringTable.GetString(48476), typeof(OpcodeTableTwo) },
			{ StringTable.GetString(48624), typeof(HelpCommandGroup) },
			{ StringTable.GetString(48454), typeof(StepNested) },
			{ StringTable.GetString(48577), typeof(ToolsCommandGroup) },
			{ StringTable.GetString(41200), typeof(WindowCommandGroup) },
			{ StringTable.GetString(42783), typeof(StepIndexed) },
			{ StringTable.GetString(42770), typeof(DebugCommandGroup) },
			{ StringTable.GetString(42752), typeof(ProjectCommandGroup) },
			{ StringTable.GetString(41029), typeof(BuildCommandGroup) },
			{ StringTable.GetString(41096), typeof(NavigateCommandGroup) },
			{ StringTable.GetString(41148), typeof(EcuFlashProvider) },
			{ StringTable.GetString(41078), typeof(EcuLogProvider) },
			{ StringTable.GetString(43550), typeof(StepCached) },
			{ StringTable.GetString(43540), typeof(SearchCommandGroup) },
			{ StringTable.GetString(43526), typeof(EcuToolProvider) },
			{ StringTable.GetString(43576), typeof(EcuCalibrationProvider) },
			{ StringTable.GetString(48610), typeof(EcuDiagnosticsProvider) },
			{ StringTable.GetString(41880), typeof(FlowStep01) },
			{ StringTable.GetString(48243), typeof(FlowStep02) },
			{ StringTable.GetString(48382), typeof(FlowStep03) },
			{ StringTable.GetString(42798), typeof(FlowStep04) },
			{ StringTable.GetString(42975), typeof(FlowStep05) },
			{ StringTable.GetString(42518), typeof(FlowStep06) },
			{ StringTable.GetString(42740), typeof(FlowStep07) },
			{ StringTable.GetString(43046), typeof(FlowStep08) },
			{ StringTable.GetString(43092), typeof(FlowStep09) },
			{ StringTable.GetString(43120), typeof(FlowStep10) },
			{ StringTable.GetString(43166), typeof(FlowStep11) },
			{ StringTable.GetString(43168), typeof(FlowStep12) },
			{ StringTable.GetString(43204), typeof(FlowStep13) },
			{ StringTable.GetString(43253), typeof(ChecksumItem) },
			{ StringTable.GetString(44818), typeof(RecentFilesItem) },
			{ StringTable.GetString(41132), typeof(OptionsItem) },
			{ StringTable.GetString(41181), typeof(ScriptStageOne) },
			{ StringTable.GetString(41166), typeof(ScriptStageTwo) },
			{ StringTable.GetString(41215), typeof(OpcodeTableThree) },
			{ StringTable.GetString(41648), typeof(OpcodeTableEleven) },
			{ StringTable.GetString(41637), typeof(FileCommandGroup) },
			{ StringTable.GetString(41664), typeof(ScriptStageThree) },
			{ StringTable.GetString(41697), typeof(ScriptStageFour) },
			{ StringTable.GetString(43561), typeof(ScriptStageFive) },
			{ StringTable.GetString(43617), typeof(ScriptStageSix) },
			{ StringTable.GetString(43666), typeof(ScriptStageSeven) },
			{ StringTable.GetString(43652), typeof(StepBuffered) },
			{ StringTable.GetString(41866), typeof(ScriptStageEight) },
			{ StringTable.GetString(41951), typeof(ScriptStageNine) },
			{ StringTable.GetString(41530), typeof(ScriptStageTen) },
			{ StringTable.GetString(41519), typeof(StepOpening) },
			{ StringTable.GetString(43702), typeof(StepFollowing) },
			{ StringTable.GetString(43742), typeof(StepMiddle) },
			{ StringTable.GetString(43729), typeof(OpcodeTableSix) },
			{ StringTable.GetString(43712), typeof(StepRouting) },
			{ StringTable.GetString(43804), typeof(StepSimple) },
			{ StringTable.GetString(43874), typeof(StepWindow) },
			{ StringTable.GetString(43961), typeof(StepFiltered) },
			{ StringTable.GetString(44015), typeof(StepGrouped) },
			{ StringTable.GetString(41344), typeof(StepRecorded) },
			{ StringTable.GetString(40991), typeof(StepLogged) },
			{ StringTable.GetString(41017), typeof(MenuBuilder) },
			{ StringTable.GetString(40998), typeof(StepPaging) },
			{ StringTable.GetString(43514), typeof(StepSorted) },
			{ StringTable.GetString(43022), typeof(StepLinked) },
			{ StringTable.GetString(43010), typeof(StepMapped) },
			{ StringTable.GetString(43060), typeof(ViewCommandGroup) },
			{ StringTable.GetString(42323), typeof(StepTyped) },
			{ StringTable.GetString(42420), typeof(StepTypedAlt) },
			{ StringTable.GetString(42463), typeof(OpcodeTableTen) },
			{ StringTable.GetString(42015), typeof(OpcodeTableFour) },
			{ StringTable.GetString(43767), typeof(OpcodeTableFive) },
			{ StringTable.GetString(43745), typeof(OpcodeTableSeven) },
			{ StringTable.GetString(43273), typeof(OpcodeTableEight) },
			{ StringTable.GetString(43472), typeof(EditCommandGroup) },
			{ StringTable.GetString(41597), typeof(EcuBinaryProvider) },
			{ StringTable.GetString(41583), typeof(EcuRomProvider) },
		};

		// Holds only two entries; StepBatched is also registered in the USB table under the key
		// for a different id, so either name can reach it.
		_BluetoothConnectionTypesLUT = new Dictionary<string, Type>()
		{
			{ StringTable.GetString(44877), typeof(StepBatched) },
			{ StringTable.GetString(44867), typeof(StepTagged) },
		};
	}

	/// <summary>
	/// Returns a new instance for the given name. Because the USB table is tried first, a name
	/// present in both tables yields its USB type. A null name makes TryGetValue throw
	/// ArgumentNullException, and an unknown name throws NotSupportedException that includes the
	/// name. With the as cast, a registered type that is not an EcuProvider gives null instead of
	/// an exception.
	/// </summary>
	public static EcuProvider Create(string conncetionType)
	{
		if (_UsbConnectionTypesLUT.TryGetValue(conncetionType, out Type type) || _BluetoothConnectionTypesLUT.TryGetValue(conncetionType, out type))
		{
			return Activator.CreateInstance(type) as EcuProvider;
		}

		throw new NotSupportedException("No such implementation: " + conncetionType);
	}

	/// <summary>
	/// Builds a new array from the USB table's keys only, in the dictionary's enumeration order;
	/// Create accepts Bluetooth names, but this method never lists them.
	/// </summary>
	public static string[] GetRegisteredNames()
	{
		var keys = _UsbConnectionTypesLUT.Keys;
		// The capacity is set to the key count, so the list does not grow while it is being
		// filled.
		var retList = new List<string>(keys.Count);
		foreach (var key in keys)
		{
			retList.Add(key);
		}
		return retList.ToArray();
	}
}

/*
 * Gives names to the numeric codes used across the program. Every member's value is written out,
 * so reordering members changes no number. Each enum fixes its backing type (int, uint or byte),
 * which sets the range a cast value must fit. Casting a number that no member names still succeeds
 * and yields an unnamed value, so code that reads raw numbers into these types cannot rely on
 * getting a listed member.
 */
using System;

/// <summary>
/// Values rise from Low to Critical, so relational tests such as level &gt;= StatusLevel.High
/// follow that order.
/// </summary>
internal enum StatusLevel : int {
	Low = 0,
	Medium = 1,
	High = 2,
	Critical = 3,
}

internal enum AdapterMode : int {
	Normal = 0,
	Fast = 1,
	Verbose = 2,
	Silent = 3,
}

internal enum ChannelKind : int {
	Serial = 0,
	Can = 1,
	Kline = 2,
	Ethernet = 3,
}

internal enum ReadResult : int {
	Success = 0,
	Partial = 1,
	Failed = 2,
}

internal enum WriteOption : int {
	Verify = 0,
	Force = 1,
	Skip = 2,
}

internal enum ToggleState : int {
	Off = 0,
	On = 1,
}

/// <summary>
/// Failure codes are negative, so a test of value &lt; 0 covers both Error and Failure.
/// </summary>
internal enum ErrorStatus : int {
	None = 0,
	Error = -1,
	Failure = -2,
}

internal enum ScanStage : uint {
	Idle = 0u,
	Scanning = 1u,
	Complete = 2u,
}

internal enum TransferStep : int {
	Header = 0,
	Body = 1,
	Footer = 2,
	Checksum = 3,
	Finish = 4,
}

internal enum LogLevel : int {
	Debug = 0,
	Info = 1,
	Warning = 2,
	Error = 3,
}

internal enum EnableState : int {
	Disabled = 0,
	Enabled = 1,
}

internal enum ProtocolCode : byte {
	Kwp = 33,
	Uds = 34,
	Can = 35,
	Kline = 36,
}

internal enum ConnectorType : int {
	Obd = 0,
	Usb = 1,
	Bluetooth = 2,
	Wifi = 3,
	Serial = 4,
	Ethernet = 5,
}

/// <summary>
/// Each member is a single bit, so features combine with | and are tested with &amp;; for example,
/// MapSwitch | DataLog is 3. Without [Flags], ToString of such a combination prints the number
/// rather than the names.
/// </summary>
internal enum FeatureFlags : uint {
	MapSwitch = 1u,
	DataLog = 2u,
	ValetMode = 4u,
	CustomInputs = 8u,
	LaunchControl = 16u,
	TractionControl = 32u,
	MalfunctionFlagsV1 = 64u,
	UiExt = 128u,
	MalfunctionFlagsV2 = 256u,
}

internal enum CommandId : int {
	Ping = 0,
	Read = 1,
	Write = 2,
	Erase = 3,
	Reset = 4,
	Verify = 5,
}

/// <summary>
/// Values 28 to 31 have no member, and UiExt sits at 39 in place of Code39.
/// </summary>
internal enum ResponseCode : uint {
	Code1 = 1u,
	Code2 = 2u,
	Code3 = 3u,
	Code4 = 4u,
	Code5 = 5u,
	Code6 = 6u,
	Code7 = 7u,
	Code8 = 8u,
	Code9 = 9u,
	Code10 = 10u,
	Code11 = 11u,
	Code12 = 12u,
	Code13 = 13u,
	Code14 = 14u,
	Code15 = 15u,
	Code16 = 16u,
	Code17 = 17u,
	Code18 = 18u,
	Code19 = 19u,
	Code20 = 20u,
	Code21 = 21u,
	Code22 = 22u,
	Code23 = 23u,
	Code24 = 24u,
	Code25 = 25u,
	Code26 = 26u,
	Code27 = 27u,
	Code32 = 32u,
	Code33 = 33u,
	Code34 = 34u,
	Code35 = 35u,
	Code36 = 36u,
	Code37 = 37u,
	Code38 = 38u,
	UiExt = 39u,
	Code40 = 40u,
	Code41 = 41u,
	Code42 = 42u,
	Code43 = 43u,
	Code44 = 44u,
	Code45 = 45u,
	Code46 = 46u,
	Code47 = 47u,
	Code48 = 48u,
	Code49 = 49u,
	Code50 = 50u,
	Code4294967041 = 4294967041u,
}

internal enum ByteMode : byte {
	Normal = 0,
	Extended = 1,
	Raw = 2,
}

/// <summary>
/// Bits 16 and 32 have no member here, unlike PinMask, which names all eight.
/// </summary>
internal enum BitMask : byte {
	Bit1 = 1,
	Bit2 = 2,
	Bit4 = 4,
	Bit8 = 8,
	Bit64 = 64,
	Bit128 = 128,
}

internal enum PinMask : byte {
	Pin1 = 1,
	Pin2 = 2,
	Pin4 = 4,
	Pin8 = 8,
	Pin16 = 16,
	Pin32 = 32,
	Pin64 = 64,
	Pin128 = 128,
}

/// <summary>
/// Only this enum carries [Flags], though it names a single bit.
/// </summary>
[Flags]
internal enum StatusFlags2 : byte {
	Active = 1,
}

/// <summary>
/// Because several names below share one value, ToString or Enum.GetName on 0, 10 or 39 may return
/// any of the names for it; compare values, not names.
/// </summary>
internal enum FaultCode : int {
	Fault0 = 0,
	Fault1 = 1,
	Fault2 = 2,
	Fault3 = 3,
	Fault4 = 4,
	Fault5 = 5,
	Fault6 = 6,
	Fault7 = 7,
	Fault8 = 8,
	Fault9 = 9,
	Fault10 = 10,
	Fault11 = 11,
	Fault12 = 12,
	Fault13 = 13,
	Fault14 = 14,
	Fault15 = 15,
	Fault16 = 16,
	Fault17 = 17,
	Fault18 = 18,
	Fault19 = 19,
	Fault20 = 20,
	Fault21 = 21,
	Fault22 = 22,
	Fault23 = 23,
	Fault24 = 24,
	Fault25 = 25,
	Fault26 = 26,
	Fault27 = 27,
	Fault28 = 28,
	Fault29 = 29,
	Fault30 = 30,
	Fault31 = 31,
	Fault32 = 32,
	Fault33 = 33,
	Fault34 = 34,
	Fault35 = 35,
	Fault36 = 36,
	Fault37 = 37,
	Fault38 = 38,
	Fault39 = 39,
	Fault40 = 40,
	Fault41 = 41,
	Fault42 = 42,
	Fault43 = 43,
	Fault44 = 44,
	Fault45 = 45,
	Fault46 = 46,
	Fault47 = 47,
	Fault48 = 48,
	Fault49 = 49,
	Fault50 = 50,
	Fault51 = 51,
	Fault52 = 52,
	Fault53 = 53,
	Fault54 = 54,
	Fault55 = 55,
	Fault56 = 56,
	Fault57 = 57,
	// The names callers test against: success, the retry-worthy "conditions not correct" (Fault10)
	// and "not supported in this session" (Fault39), after which the session is entered again.
	None = Fault0,
	Success = Fault0,
	Ok = Fault0,
	Retry = Fault10,
	Success2 = Fault39,
}

/// <summary>
/// Mode (uint) and LoggingStage (int) are separate enums whose numbers overlap. Do not cast one to the
/// other.
/// </summary>
internal enum Mode : uint {
	Idle = 0u,
	Read = 1u,
	Write = 2u,
}

internal enum LoggingStage : int {
	Init = 0,
	Connect = 1,
	Transfer = 2,
	Finish = 3,
}

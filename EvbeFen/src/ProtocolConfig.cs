/*
 * Defines the per-module profiles that the rest of the program reads to learn how to talk to a
 * given control module. Each class overrides EcuDefinition (or a shared base) members with
 * constant answers: display strings fetched by numeric id from ResourceText, command byte arrays,
 * checksum stage, access mode, memory layout and key transform. Callers read these properties and
 * call LoadLogParams, and no profile holds state beyond readonly fields set at construction.
 * Variant classes derive from a full profile and replace only names, log file and retry count, so
 * everything else is inherited. AuxProfileBase2 gathers the settings its three range profiles
 * share and builds their layouts through CreateAddressRange.
 */
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

/// <summary>
/// Engine module profile that needs seed-key access, a calibration id and a VIN match, and carries
/// both a primary and a fallback memory layout; VolkswagenEcmVariantProfile inherits all of this.
/// </summary>
internal class VolkswagenEcmProfile : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(47529);
    public override string ShortName => ResourceText.GetString(47519);
    public override EcuType EcuType => EvbeFen.EcuType.Ecm;
    public override string FamilyName => ResourceText.GetString(47495);
    public override bool RequiresSeedKey => true;
    public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.Volkswagen;
    public override bool HasCalibrationId => true;
    public override VinType VinFormat => VinType.ObdStandard;
    /// <summary>
    /// MemoryLayout and FallbackMemoryLayout share MaxSize 2024 and differ only in Timeout (2016
    /// versus 1792), so a caller that switches to the fallback changes only that one value.
    /// </summary>
    public override TransferOptions MemoryLayout => memoryLayout;
    public override TransferOptions FallbackMemoryLayout => fallbackMemoryLayout;
    public override bool RequiresVinMatch => true;
    public override Endian ByteOrder => Endian.Little;
    /// <summary>
    /// The command properties return the same readonly array instance on every read. Readonly stops
    /// the field from being reassigned but not its bytes from being changed, so callers must treat
    /// the arrays as read-only, or every later use of this profile sees the edit.
    /// </summary>
    public override byte[] ProbeCommand => probeCommand;
    public override byte[] ReadCommand => readCommand;
    public override byte[] WriteCommand => writeCommand;
    public override byte[] ResetCommand => resetCommand;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage7;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Read;
    public override FrameConfig SegmentMap => segmentMap;
    public override string DefaultLabel => ResourceText.GetString(47484);
    /// <summary>
    /// Each call invokes XmlLogParamsFile.Load again with the file name from resource id 47451, and
    /// nothing is cached here; the profile's own EcuType (Ecm) and the caller's group are passed to
    /// ToLogParams.
    /// </summary>
    public override LogParam[] LoadLogParams(string group) => XmlLogParamsFile.Load(ResourceText.GetString(47451)).ToLogParams(EcuType, group);
    /// <summary>
    /// Being expression-bodied, each read builds a new TransformOptions holding a new
    /// ChecksumStamper, unlike FordEcmProfile, which returns one stored instance; a caller that
    /// holds or compares the object gets a fresh one each time.
    /// </summary>
    public override TransformOptions KeyProvider => new TransformOptions { Transform = new ChecksumStamper() };
    public override int RetryCount => 4194304;
    /// <summary>
    /// MaxSize is 8 above Timeout here (2024 - 2016), the same gap the TCM, Ford, Aux and Abs
    /// layouts keep between their two values.
    /// </summary>
    readonly TransferOptions memoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 2016, MaxSize = 2024 };
    readonly TransferOptions fallbackMemoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 1792, MaxSize = 2024 };
    readonly byte[] probeCommand = new byte[] { 62, 63 };
    readonly byte[] readCommand = new byte[] { 62, 62 };
    readonly byte[] writeCommand = new byte[] { 62, 65 };
    readonly byte[] resetCommand = new byte[] { 62, 112 };
    /// <summary>
    /// The segment map holds one primary address built from the single byte 3, with padding byte
    /// 168 and mode 1; AuxProfileBase2 builds the same address but leaves padding and mode at
    /// FrameConfig's defaults.
    /// </summary>
    readonly FrameConfig segmentMap = new FrameConfig { PrimaryAddress = new ProtocolInterpreter(new byte[] { 3 }), PaddingByte = 168, Mode = 1 };
}

/// <summary>
/// Transmission counterpart of VolkswagenEcmProfile with the same command bytes and segment map. It
/// has no reset command, and it does not override HasCalibrationId, VinFormat, ByteOrder or
/// ResetCommand, so those answers come from EcuDefinition.
/// </summary>
internal class VolkswagenTcmProfile : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(47430);
    public override string ShortName => ResourceText.GetString(47404);
    public override EcuType EcuType => EvbeFen.EcuType.Tcm;
    public override string FamilyName => ResourceText.GetString(47380);
    public override bool RequiresSeedKey => true;
    public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.Volkswagen;
    public override TransferOptions MemoryLayout => memoryLayout;
    public override TransferOptions FallbackMemoryLayout => fallbackMemoryLayout;
    public override bool RequiresVinMatch => true;
    public override byte[] ProbeCommand => probeCommand;
    public override byte[] ReadCommand => readCommand;
    public override byte[] WriteCommand => writeCommand;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage7;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Read;
    public override FrameConfig SegmentMap => segmentMap;
    public override string DefaultLabel => ResourceText.GetString(47363);
    public override LogParam[] LoadLogParams(string group) => XmlLogParamsFile.Load(ResourceText.GetString(48878)).ToLogParams(EcuType, group);
    /// <summary>
    /// Unlike the engine profile, the key options set only ByteOrder to little-endian and no
    /// Transform, and a new object is built on every read.
    /// </summary>
    public override TransformOptions KeyProvider => new TransformOptions { ByteOrder = Endian.Little };
    public override int RetryCount => 1540096;
    /// <summary>
    /// Both values are one above the engine profile's (2017/2025), and the fallback again changes
    /// only Timeout, to 1792.
    /// </summary>
    readonly TransferOptions memoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 2017, MaxSize = 2025 };
    readonly TransferOptions fallbackMemoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 1792, MaxSize = 2025 };
    readonly byte[] probeCommand = new byte[] { 62, 63 };
    readonly byte[] readCommand = new byte[] { 62, 62 };
    readonly byte[] writeCommand = new byte[] { 62, 65 };
    readonly FrameConfig segmentMap = new FrameConfig { PrimaryAddress = new ProtocolInterpreter(new byte[] { 3 }), PaddingByte = 168, Mode = 1 };
}

/// <summary>
/// Engine profile whose command arrays are three bytes: the prefix 1, 236 followed by the same
/// final byte the Volkswagen profiles use for each command (63 probe, 62 read, 65 write, 112
/// reset). It has one memory layout, does not override the fallback layout or segment map, and uses
/// the Control access mode.
/// </summary>
internal class FordEcmProfile : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(48845);
    public override string ShortName => ResourceText.GetString(48828);
    public override EcuType EcuType => EvbeFen.EcuType.Ecm;
    public override string FamilyName => ResourceText.GetString(48801);
    public override bool RequiresSeedKey => true;
    /// <summary>
    /// The calibration id is read with the FordSwPartNumber format rather than the Volkswagen one
    /// used above.
    /// </summary>
    public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.FordSwPartNumber;
    public override bool HasCalibrationId => true;
    public override VinType VinFormat => VinType.ObdStandard;
    public override TransferOptions MemoryLayout => memoryLayout;
    public override bool RequiresVinMatch => true;
    public override byte[] ProbeCommand => probeCommand;
    public override byte[] ReadCommand => readCommand;
    public override byte[] WriteCommand => writeCommand;
    public override byte[] ResetCommand => resetCommand;
    public override Endian ByteOrder => Endian.Little;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage7;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Control;
    public override TransformOptions KeyProvider => keyProvider;
    public override LogParam[] LoadLogParams(string group) => XmlLogParamsFile.Load(ResourceText.GetString(48806)).ToLogParams(EcuType, group);
    public override int RetryCount => 8388608;
    readonly TransferOptions memoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 2016, MaxSize = 2024 };
    readonly byte[] probeCommand = new byte[] { 1, 236, 63 };
    readonly byte[] readCommand = new byte[] { 1, 236, 62 };
    readonly byte[] writeCommand = new byte[] { 1, 236, 65 };
    readonly byte[] resetCommand = new byte[] { 1, 236, 112 };
    /// <summary>
    /// Created once per profile object, so every read of KeyProvider returns this same instance,
    /// with its ByteTransform over the single byte 3.
    /// </summary>
    readonly TransformOptions keyProvider = new TransformOptions { Transform = new ByteTransform(new byte[] { 3 }) };
}

/// <summary>
/// Takes everything except name, key transform, retry count and read delay from EcmDefinitionBase2;
/// its read delay of 375 is 75 above SizedBlockProfile's 300.
/// </summary>
internal class ExtendedBlockProfile : EcmDefinitionBase2
{
    public override string DisplayName => ResourceText.GetString(48782);
    public override TransformOptions KeyProvider => keyProvider;
    public override int RetryCount => 2097152;
    public override int ReadDelay => 375;
    readonly TransformOptions keyProvider = new TransformOptions { Transform = new SegmentTransform(1, 0) };
}

/// <summary>
/// The two BasicLogProfile classes differ from each other only in name, short name and the resource
/// id of the log parameter file; all other settings come from BmwCalPartNumberBase.
/// </summary>
internal class BasicLogProfileA : BmwCalPartNumberBase
{
    public override string DisplayName => ResourceText.GetString(48766);
    public override string ShortName => ResourceText.GetString(48737);
    /// <summary>
    /// The EcuType passed here is whatever BmwCalPartNumberBase reports, since this class does not
    /// override it.
    /// </summary>
    public override LogParam[] LoadLogParams(string group) => XmlLogParamsFile.Load(ResourceText.GetString(48733)).ToLogParams(EcuType, group);
}

internal class BasicLogProfileB : BmwCalPartNumberBase
{
    public override string DisplayName => ResourceText.GetString(48707);
    public override string ShortName => ResourceText.GetString(48690);
    public override LogParam[] LoadLogParams(string group) => XmlLogParamsFile.Load(ResourceText.GetString(48686)).ToLogParams(EcuType, group);
}

/// <summary>
/// The Aux module profiles and AbsModuleProfile need no seed key and set no command bytes,
/// calibration or VIN rules. They differ mainly in names and layout sizes: A, B, C and the Abs
/// profile use Stage6 with Write access, while D uses Stage7 with Control.
/// </summary>
internal class AuxModuleProfileA : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(48660);
    public override string ShortName => ResourceText.GetString(48654);
    public override EcuType EcuType => EvbeFen.EcuType.Aux;
    public override string FamilyName => ResourceText.GetString(49144);
    public override bool RequiresSeedKey => false;
    public override TransferOptions MemoryLayout => memoryLayout;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage6;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Write;
    readonly TransferOptions memoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 1936, MaxSize = 1944 };
}

/// <summary>
/// Same shape as the Aux profiles, but it reports EcuType.Abs, with layout values 1888/1896.
/// </summary>
internal class AbsModuleProfile : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(49148);
    public override string ShortName => ResourceText.GetString(49131);
    public override EcuType EcuType => EvbeFen.EcuType.Abs;
    public override string FamilyName => ResourceText.GetString(49125);
    public override bool RequiresSeedKey => false;
    public override TransferOptions MemoryLayout => memoryLayout;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage6;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Write;
    readonly TransferOptions memoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 1888, MaxSize = 1896 };
}

internal class AuxModuleProfileB : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(49101);
    public override string ShortName => ResourceText.GetString(49081);
    public override EcuType EcuType => EvbeFen.EcuType.Aux;
    public override string FamilyName => ResourceText.GetString(49072);
    public override bool RequiresSeedKey => false;
    public override TransferOptions MemoryLayout => memoryLayout;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage6;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Write;
    readonly TransferOptions memoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 1824, MaxSize = 1832 };
}

internal class AuxModuleProfileC : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(49077);
    public override string ShortName => ResourceText.GetString(49070);
    public override EcuType EcuType => EvbeFen.EcuType.Aux;
    public override string FamilyName => ResourceText.GetString(49051);
    public override bool RequiresSeedKey => false;
    public override TransferOptions MemoryLayout => memoryLayout;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage6;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Write;
    readonly TransferOptions memoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 1828, MaxSize = 1836 };
}

/// <summary>
/// Differs from the other Aux module profiles by using checksum Stage7 and the Control access mode,
/// the same pair AuxProfileBase2 fixes for its subclasses.
/// </summary>
internal class AuxModuleProfileD : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(49054);
    public override string ShortName => ResourceText.GetString(49036);
    public override EcuType EcuType => EvbeFen.EcuType.Aux;
    public override string FamilyName => ResourceText.GetString(49017);
    public override bool RequiresSeedKey => false;
    public override TransferOptions MemoryLayout => memoryLayout;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage7;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Control;
    readonly TransferOptions memoryLayout = new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = 1940, MaxSize = 1948 };
}

/// <summary>
/// Adds only a name, retry count and read delay to DrabetixEcmProfileBase.
/// </summary>
internal class SizedBlockProfile : DrabetixEcmProfileBase
{
    public override string DisplayName => ResourceText.GetString(49009);
    public override int RetryCount => 2097152;
    public override int ReadDelay => 300;
}

/// <summary>
/// Inherits every command, layout and key setting from VolkswagenEcmProfile and swaps in its own
/// names and log parameter file; its RetryCount override returns the same 4194304 as the parent.
/// </summary>
internal class VolkswagenEcmVariantProfile : VolkswagenEcmProfile
{
    public override string DisplayName => ResourceText.GetString(48992);
    public override string ShortName => ResourceText.GetString(48969);
    /// <summary>
    /// Because EcuType is inherited, Ecm is passed to ToLogParams just as in the parent; only the
    /// file's resource id changes.
    /// </summary>
    public override LogParam[] LoadLogParams(string group) => XmlLogParamsFile.Load(ResourceText.GetString(48944)).ToLogParams(EcuType, group);
    public override int RetryCount => 4194304;
}

/// <summary>
/// Inherits the TCM commands and layouts unchanged; RetryCount rises from the parent's 1540096 to
/// 1572864, a difference of 32768.
/// </summary>
internal class VolkswagenTcmVariantProfile : VolkswagenTcmProfile
{
    public override string DisplayName => ResourceText.GetString(48926);
    public override string ShortName => ResourceText.GetString(48903);
    public override LogParam[] LoadLogParams(string group) => XmlLogParamsFile.Load(ResourceText.GetString(48366)).ToLogParams(EcuType, group);
    public override int RetryCount => 1572864;
}

/// <summary>
/// Base for the AuxRangeProfile classes. It fixes the seed-key, type, checksum, access and segment
/// map answers and leaves names and both layouts to each subclass.
/// </summary>
internal abstract class AuxProfileBase2 : EcuDefinition
{
    public override bool RequiresSeedKey => false;
    public override EcuType EcuType => EvbeFen.EcuType.Aux;
    public override bool SupportsFlash => true;
    public override Stage ChecksumScheme => Stage.Stage7;
    public override bool SupportsDataRead => true;
    public override RequestKind AccessMode => RequestKind.Control;
    public override FrameConfig SegmentMap => segmentMap;
    /// <summary>
    /// Static because subclasses call it from field initializers, where C# allows no reference to
    /// the instance. Start becomes Timeout and end becomes MaxSize; for example,
    /// CreateAddressRange(1812, 1918) gives Timeout 1812 and MaxSize 1918, with both flags false.
    /// </summary>
    protected static TransferOptions CreateAddressRange(uint start, uint end) => new TransferOptions { IsEnabled = false, IsAuthenticated = false, Timeout = start, MaxSize = end };
    /// <summary>
    /// Each instance builds its own FrameConfig, but every subclass gets the same contents: only
    /// the address byte 3.
    /// </summary>
    readonly FrameConfig segmentMap = new FrameConfig { PrimaryAddress = new ProtocolInterpreter(new byte[] { 3 }) };
}

/// <summary>
/// The three range profiles differ only in names and in the start value of their primary layout
/// (1812, 1808, 1811). Each fallback keeps the same end value and sets start to 1792.
/// </summary>
internal class AuxRangeProfileA : AuxProfileBase2
{
    public override string DisplayName => ResourceText.GetString(48332);
    public override string ShortName => ResourceText.GetString(48307);
    public override string FamilyName => ResourceText.GetString(48294);
    public override TransferOptions MemoryLayout => memoryLayout;
    public override TransferOptions FallbackMemoryLayout => fallbackMemoryLayout;
    readonly TransferOptions memoryLayout = AuxProfileBase2.CreateAddressRange(1812, 1918);
    /// <summary>
    /// The fallback start of 1792 matches the fallback Timeout of the Volkswagen profiles.
    /// </summary>
    readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792, 1918);
}

internal class AuxRangeProfileB : AuxProfileBase2
{
    public override string DisplayName => ResourceText.GetString(48272);
    public override string ShortName => ResourceText.GetString(48261);
    public override string FamilyName => ResourceText.GetString(48246);
    public override TransferOptions MemoryLayout => memoryLayout;
    public override TransferOptions FallbackMemoryLayout => fallbackMemoryLayout;
    /// <summary>
    /// Start 1808 is the lowest of the three primary starts, and end 1914 is the lowest of the
    /// three end values.
    /// </summary>
    readonly TransferOptions memoryLayout = AuxProfileBase2.CreateAddressRange(1808, 1914);
    readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792, 1914);
}

internal class AuxRangeProfileC : AuxProfileBase2
{
    public override string DisplayName => ResourceText.GetString(48238);
    public override string ShortName => ResourceText.GetString(48212);
    public override string FamilyName => ResourceText.GetString(48186);
    public override TransferOptions MemoryLayout => memoryLayout;
    public override TransferOptions FallbackMemoryLayout => fallbackMemoryLayout;
    /// <summary>
    /// Start 1811 and end 1917 sit one below AuxRangeProfileA's values, with the same 1792 fallback
    /// start.
    /// </summary>
    readonly TransferOptions memoryLayout = AuxProfileBase2.CreateAddressRange(1811, 1917);
    readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792, 1917);
}

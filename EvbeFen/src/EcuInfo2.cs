using System;
using EvbeFen;
using EvbeFen.Logging;

/// <summary>
/// Base description of a control unit in this generation's vehicle lists (the other generation's
/// EcuDefinition). The profiles are written in several dialects that name the same value
/// differently, so each value below is a chain: the name callers read comes first and hands on
/// to the next name until a profile overrides one; the last name gives the default.
/// </summary>
internal abstract class EcuInfo2
{
    private readonly StyleSettings segmentMap = new StyleSettings();
    private readonly ProtocolSettings keyProvider = new ProtocolSettings();

    // Display name and short name.
    public virtual string Name => DisplayName;
    public virtual string DisplayName => null;
    public virtual string Description => Title;
    public virtual string Title => null;

    // Kind of module.
    public virtual EcuType Kind => TargetEcuType;
    public virtual EcuType TargetEcuType => EcuType;
    public virtual EcuType EcuType => EcuKind;
    public virtual EcuType EcuKind => Family;
    public virtual EcuType Family => default;

    // Family name.
    public virtual string ModelName => ModuleName;
    public virtual string ModuleName => ModelCode;
    public virtual string ModelCode => Alias;
    public virtual string Alias => Label;
    public virtual string Label => null;

    // The module is unlocked with a seed key (listed in the vehicle report and sent to the tuner;
    // its licence profile is read, its products are offered).
    public virtual bool IsAvailable => HasProfile;
    public virtual bool HasProfile => IsSelected;
    public virtual bool IsSelected => IsSupported;
    public virtual bool IsSupported => SupportsReadout;
    public virtual bool SupportsReadout => IsPrimary;
    public virtual bool IsPrimary => IsEcm;
    public virtual bool IsEcm => IsDiagnosticOnly;
    public virtual bool IsDiagnosticOnly => false;
    // Marked in the logging ECU choice (EcuDefinition.IsLegacy's twin); no module is.
    public virtual bool IsMarked => false;

    // Calibration id and VIN.
    public virtual CalibrationIdType CalibrationIdKind => CalIdType;
    public virtual CalibrationIdType CalIdType => CalibrationIdFormat;
    public virtual CalibrationIdType CalibrationIdFormat => default;
    public virtual bool SupportsVinRead => SupportsCalibrationId;
    public virtual bool SupportsCalibrationId => ReadsVin;
    public virtual bool ReadsVin => HasVinSupport;
    public virtual bool HasVinSupport => HasCalibrationId;
    public virtual bool HasCalibrationId => false;
    public virtual VinType VinType => VinKind;
    public virtual VinType VinKind => VinFormat;
    public virtual VinType VinFormat => default;

    // CAN addressing, null when the module is reached over K-line.
    public virtual AddressRange2 GetAddressRange(ReadContext context) => GetMemoryRange(context);
    public virtual AddressRange2 GetMemoryRange(ReadContext context) => CreateMemoryRange(context);
    public virtual AddressRange2 CreateMemoryRange(ReadContext context) => GetYearRange(context);
    public virtual AddressRange2 GetYearRange(ReadContext context) => GetSupportedYears(context);
    public virtual AddressRange2 GetSupportedYears(ReadContext context) => null;

    // CAN bit rate.
    public virtual int SlotLayout => 500 * 1000;
    public virtual int SlotAddress => SlotLayout;
    public virtual int BaseAddress => SlotLayout;

    // K-line baud rate and header, the header null when the module is reached over CAN.
    public virtual int GetAccessAddress(ReadContext context) => GetAccessTarget(context);
    public virtual int GetDeviceAddress(ReadContext context) => GetAccessTarget(context);
    public virtual int GetAccessTarget(ReadContext context) => GetBlockSize(context);
    public virtual int GetBlockSize(ReadContext context) => GetRequestId(context);
    public virtual int GetRequestId(ReadContext context) => 38400;
    public virtual AccessOptions GetAccessOptions(ReadContext context) => GetBlockOptions(context);
    public virtual AccessOptions GetBlockOptions(ReadContext context) => null;

    // Session changes sent after connecting, before disconnecting, and around log filtering.
    public virtual PayloadReplayer StartSequence => OnSuccessGroup;
    public virtual PayloadReplayer OnSuccessGroup => MatchBytes;
    public virtual PayloadReplayer MatchBytes => RequestId;
    public virtual PayloadReplayer RequestId => ResponseMask;
    public virtual PayloadReplayer ResponseMask => null;
    public virtual PayloadReplayer EndSequence => OnCompletionGroup;
    public virtual PayloadReplayer OnCompletionGroup => ResponseConfig;
    public virtual PayloadReplayer ResponseConfig => null;
    public virtual PayloadReplayer BeforeFilter => null;
    public virtual PayloadReplayer AfterFilter => null;

    // The module must match the vehicle's VIN, and its block read layout.
    public virtual bool SupportsExtendedRead => HasCommands;
    public virtual bool HasCommands => HasKeyMask;
    public virtual bool HasKeyMask => SupportsChecksum;
    public virtual bool SupportsChecksum => ChecksumEnabled;
    public virtual bool ChecksumEnabled => false;
    public virtual ConfigNode Node => ChecksumConfig;
    public virtual ConfigNode ChecksumConfig => Layout;
    public virtual ConfigNode Layout => null;

    // The four module commands.
    public virtual byte[] RequestBytesA => FirstCommand;
    public virtual byte[] FirstCommand => KeyMaskOne;
    public virtual byte[] KeyMaskOne => ReadCommandBytes;
    public virtual byte[] ReadCommandBytes => CommandBytesOne;
    public virtual byte[] CommandBytesOne => ReadCommand;
    public virtual byte[] ReadCommand => null;
    public virtual byte[] RequestBytesB => SecondCommand;
    public virtual byte[] SecondCommand => KeyMaskTwo;
    public virtual byte[] KeyMaskTwo => WriteCommandBytes;
    public virtual byte[] WriteCommandBytes => CommandBytesTwo;
    public virtual byte[] CommandBytesTwo => WriteCommand;
    public virtual byte[] WriteCommand => null;
    public virtual byte[] RequestBytesC => ThirdCommand;
    public virtual byte[] ThirdCommand => KeyMaskThree;
    public virtual byte[] KeyMaskThree => EraseCommandBytes;
    public virtual byte[] EraseCommandBytes => CommandBytesThree;
    public virtual byte[] CommandBytesThree => EraseCommand;
    public virtual byte[] EraseCommand => null;
    public virtual byte[] RequestBytesD => FourthCommand;
    public virtual byte[] FourthCommand => KeyMaskFour;
    public virtual byte[] KeyMaskFour => ExecuteCommandBytes;
    public virtual byte[] ExecuteCommandBytes => CommandBytesFour;
    public virtual byte[] CommandBytesFour => ResetCommand;
    public virtual byte[] ResetCommand => null;
    public virtual Endian ByteOrder => Endian.Big;

    // Trouble codes: whether and how they are read and cleared, and the frame settings used.
    public virtual bool SupportsRead => SupportsLiveData;
    public virtual bool SupportsLiveData => SupportsDownload;
    public virtual bool SupportsDownload => SupportsLive;
    public virtual bool SupportsLive => IsEnabled;
    public virtual bool IsEnabled => false;
    public virtual ProfileCategory AccessMode => Category;
    public virtual ProfileCategory Category => DataLayout;
    public virtual ProfileCategory DataLayout => ChecksumMethod;
    public virtual ProfileCategory ChecksumMethod => default;
    public virtual bool SupportsClear => SupportsWrite;
    public virtual bool SupportsWrite => SupportsUpload;
    public virtual bool SupportsUpload => false;
    public virtual ProtocolType ReadMode => Protocol;
    public virtual ProtocolType Protocol => ProtocolKind;
    public virtual ProtocolType ProtocolKind => Mode;
    public virtual ProtocolType Mode => Addressing;
    public virtual ProtocolType Addressing => default;
    public virtual StyleSettings ChecksumSettings => Style;
    public virtual StyleSettings Style => AddressSettings;
    public virtual StyleSettings AddressSettings => SeedKeyConfig;
    public virtual StyleSettings SeedKeyConfig => Detection;
    public virtual StyleSettings Detection => ExtraOptions;
    public virtual StyleSettings ExtraOptions => segmentMap;

    // Type of the trouble-code text table, and of the procedure the module runs.
    public virtual Type CodeTableType => MapType;
    public virtual Type MapType => ResultType;
    public virtual Type ResultType => ModuleType;
    public virtual Type ModuleType => DecoderType;
    public virtual Type DecoderType => ProfileType;
    public virtual Type ProfileType => null;
    public virtual Type ProcedureType => ParserType;
    public virtual Type ParserType => AltModuleType;
    public virtual Type AltModuleType => ExtraModuleType;
    public virtual Type ExtraModuleType => VinDataType;
    public virtual Type VinDataType => RecordType;
    public virtual Type RecordType => DataType;
    public virtual Type DataType => null;

    // What a logging connection applies first.
    public virtual ProtocolSettings Context => ProtocolConfig;
    public virtual ProtocolSettings ProtocolConfig => SecurityAccess;
    public virtual ProtocolSettings SecurityAccess => LogSettings;
    public virtual ProtocolSettings LogSettings => Descriptor;
    public virtual ProtocolSettings Descriptor => SecurityConfig;
    public virtual ProtocolSettings SecurityConfig => ExtendedOptions;
    public virtual ProtocolSettings ExtendedOptions => keyProvider;

    // Log parameters, their filters and value names.
    public virtual LogParam[] LoadLogParams(string key) => GetLogParams(key);
    public virtual LogParam[] GetLogParams(string key) => BuildLogParams(key);
    public virtual LogParam[] BuildLogParams(string key) => new LogParam[0];
    public virtual string[] FilterNames => Tags;
    public virtual string[] Tags => LogFieldNames;
    public virtual string[] LogFieldNames => new string[0];
    // The tool sessions the module offers (session keys; a TPMS module names its TPMS tool).
    public virtual string[] SupportedItems => Aliases;
    public virtual string[] Aliases => AliasNames;
    public virtual string[] AliasNames => SoftwareNumbers;
    public virtual string[] SoftwareNumbers => new string[0];

    public virtual string MapValue(string value)
    {
        return value;
    }

    // Retries (the revision the interface is set to), ROM size and read delay.
    public virtual int Revision => RetryCount;
    public virtual int RetryCount => 0;
    public virtual int RomSize => MaxReadSize;
    public virtual int MaxReadSize => MaxBlockSize;
    public virtual int MaxBlockSize => BufferSize;
    public virtual int BufferSize => MaxSize;
    public virtual int MaxSize => Capabilities;
    public virtual int Capabilities => 0;
    public virtual int ReadDelay => DelayMs;
    public virtual int DelayMs => ResponseMarker;
    public virtual int ResponseMarker => VinLength;
    public virtual int VinLength => ReadLength;
    public virtual int ReadLength => 0;

    public virtual bool SupportsSecurity => false;
    public virtual bool SupportsReset => false;
}

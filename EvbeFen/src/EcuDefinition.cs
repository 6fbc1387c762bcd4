/*
 * Describes a control unit in a form that concrete definitions specialize. Abstract members make
 * each subclass supply its names, type and capability flags, while virtual members give defaults
 * that a subclass overrides one at a time. Several defaults are read from other virtual members,
 * so overriding a property such as BaudRate or MemoryLayout also changes its Default or Fallback
 * counterpart. Log parameters come through GetCachedLogParams, which calls the overridable
 * LoadLogParams and keeps the result for the last key asked for.
 */
using System;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

internal abstract class EcuDefinition
{
    #region fields

    private readonly EvbeFen.CalibrationIdType calibrationIdFormat;
    private readonly bool hasCalibrationId;
    private readonly EvbeFen.VinType vinFormat;
    /// <summary>
    /// Backing values for the command properties. They are private and readonly, so a subclass that
    /// needs its own bytes overrides the property rather than setting these.
    /// </summary>
    private readonly byte[] probeCommand, readCommand, writeCommand, resetCommand;
    private readonly TransferOptions memoryLayout;
    private readonly AccessOptions connectionSettings;
    private readonly ReaderContext accessConfig = new ReaderContext();
    private readonly string[] aliasNames = new string[0];
    private readonly Stage checksumScheme;
    private readonly RequestKind accessMode;
    private readonly FrameConfig segmentMap = new FrameConfig();
    /// <summary>
    /// Key and result of the most recent LoadLogParams call. They are kept together so
    /// GetCachedLogParams can tell whether the cached array belongs to the requested key.
    /// </summary>
    private string cachedLogParamsKey;
    private LogParam[] cachedLogParams;
    private readonly TransformOptions keyProvider = new TransformOptions();
    private readonly string[] additionalNames = new string[0];

    #endregion


    #region EcuBase members

    public abstract string DisplayName { get; }
    public abstract string ShortName { get; }
    public abstract EvbeFen.EcuType EcuType { get; }
    public abstract string FamilyName { get; }
    public abstract bool RequiresSeedKey { get; }
    public virtual EvbeFen.CalibrationIdType CalibrationIdFormat => calibrationIdFormat;
    public virtual bool HasCalibrationId => hasCalibrationId;
    public virtual EvbeFen.VinType VinFormat => vinFormat;
    public virtual bool RequiresVinMatch => false;
    public virtual ReaderContext AccessConfig => accessConfig;
    public virtual byte[] ProbeCommand => probeCommand;
    public virtual byte[] ReadCommand => readCommand;
    public virtual byte[] WriteCommand => writeCommand;
    public virtual byte[] ResetCommand => resetCommand;
    public virtual EvbeFen.Endian ByteOrder => EvbeFen.Endian.Big;
    /// <summary>
    /// 500 * 1000 gives 500000, a decimal figure and not a power of two.
    /// </summary>
    public virtual int MaxBufferSize => 500 * 1000;
    public virtual TransferOptions MemoryLayout => memoryLayout;
    public virtual int AddressOffset => 0;
    public virtual int BaudRate => 38400;
    public virtual AccessOptions ConnectionSettings => connectionSettings;
    /// <summary>
    /// The Default and Fallback members read the overridable properties each time they are called.
    /// A subclass that overrides BaudRate, ConnectionSettings or MemoryLayout therefore changes
    /// these as well, unless it overrides them too.
    /// </summary>
    public virtual int DefaultBaudRate => BaudRate;
    public virtual AccessOptions DefaultConnectionSettings => ConnectionSettings;
    public virtual TransferOptions DefaultMemoryLayout => MemoryLayout;
    public virtual TransferOptions FallbackMemoryLayout => MemoryLayout;
    public virtual ProtocolInterpreter ProbeHandler => null;
    public virtual ProtocolInterpreter ReadHandler => null;
    public virtual ProtocolInterpreter WriteHandler => null;
    public virtual ProtocolInterpreter EraseHandler => null;
    public virtual string[] AliasNames => aliasNames;
    public abstract bool SupportsFlash { get; }
    public virtual Stage ChecksumScheme => checksumScheme;
    public abstract bool SupportsDataRead { get; }
    public virtual RequestKind AccessMode => accessMode;
    public virtual FrameConfig SegmentMap => segmentMap;
    public virtual string DefaultLabel => ResourceText.GetString(33603);
    public virtual TransformOptions KeyProvider => keyProvider;


    /// <summary>
    /// The default returns an empty array rather than null, so callers can iterate without a null
    /// check when a subclass has no log parameters.
    /// </summary>
    public virtual LogParam[] LoadLogParams(string key)
    {
        return new LogParam[0];
    }

    public virtual LogParam[] GetCachedLogParams(string key)
    {
        // Only one key is cached, so alternating calls with keys A and B reload on every call. A
        // null key matches the initial null cachedLogParamsKey, but the first call still loads
        // because cachedLogParams starts null. An override of LoadLogParams that returns null
        // causes a reload on every call.
        if (cachedLogParams == null || cachedLogParamsKey != key)
        {
            cachedLogParams = LoadLogParams(key);
            cachedLogParamsKey = key;
        }

        return cachedLogParams;
    }

    public virtual string[] AdditionalNames => additionalNames;
    public virtual bool IsLegacy => false;

    public virtual string NormalizeValue(string value)
    {
        return value;
    }

    public virtual Type ProtocolType => null;
    /// <summary>
    /// Non-virtual, so it always agrees with whatever ProtocolType a subclass returns.
    /// </summary>
    public bool HasProtocolType => ProtocolType != null;
    public virtual int RetryCount => 0;
    public virtual int ReadDelay => 0;

    #endregion
}

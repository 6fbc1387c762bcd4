/*
 * Defines an engine controller profile purely through overridden properties that callers read:
 * fixed two-byte commands, seed-key and VIN-match requirements, Stage7 checksums and Control
 * access, plus a reader context, segment map and key transform that each wrap the single byte
 * 0xC0. Most objects are built once per instance and handed out as they are; LoadLogParams is the
 * only method, and it reads an XML file on each call.
 */
using System;
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

/// <summary>
/// Matches DrabetixEcmPrimary in its bytes and limits, and adds a protocol type, retry count and
/// read delay.
/// </summary>
internal class DrabetixEcmExtended : EcuDefinition
{
    /// <summary>
    /// Same limits as the other Drabetix ECM profiles; this instance is shared by every read.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions
    {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 2016,
        MaxSize = 2024
    };

    /// <summary>
    /// Every numeric field of this reader context is 1, and the same instance is returned from
    /// AccessConfig on each read.
    /// </summary>
    private readonly ReaderContext accessConfig =
        new ReaderContext
        {
            Format = new ProtocolInterpreter(new byte[] { 0xC0 }), 
            Offset = 1, 
            Length = 1, 
            Stride = 1, 
            Count = 1
        };

    /// <summary>
    /// The four commands share the first byte 0x21 and differ only in the second; each array is
    /// handed out by reference, so callers must leave its bytes unchanged.
    /// </summary>
    private readonly byte[] probeCommand = { 0x21, 0x3F };
    private readonly byte[] readCommand = { 0x21, 0x3E };
    private readonly byte[] writeCommand = { 0x21, 0x41 };
    private readonly byte[] resetCommand = { 0x21, 0x70 };

    public override string DisplayName => ResourceText.GetString(45501);
    public override string ShortName => ResourceText.GetString(45484);

    public override EcuType EcuType => EcuType.Ecm;

    public override string FamilyName => ResourceText.GetString(45470);

    public override bool RequiresSeedKey => true;

    public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.DrabetixPartNumber;

    public override bool HasCalibrationId => true;

    public override VinType VinFormat => VinType.Drabetix;

    public override TransferOptions MemoryLayout => memoryLayout;

    /// <summary>
    /// Unlike the cached fields, this expression body builds a new interpreter over byte 0x81 on
    /// every read.
    /// </summary>
    public override ProtocolInterpreter ProbeHandler => new ProtocolInterpreter(new byte[] { 0x81 });

    public override bool RequiresVinMatch => true;

    public override ReaderContext AccessConfig => accessConfig;

    public override byte[] ProbeCommand => probeCommand;

    public override byte[] ReadCommand => readCommand;

    public override byte[] WriteCommand => writeCommand;

    public override byte[] ResetCommand => resetCommand;

    public override bool SupportsFlash => true;

    public override Stage ChecksumScheme => Stage.Stage7;

    public override bool SupportsDataRead => true;

    public override RequestKind AccessMode => RequestKind.Control;

    public override string DefaultLabel => ResourceText.GetString(45463);

    private readonly FrameConfig segmentMap =
        new FrameConfig
        {
            PrimaryAddress = new ProtocolInterpreter(new byte[] { 0xC0 })
        };

    public override FrameConfig SegmentMap => segmentMap;

    private readonly TransformOptions keyProvider =
        new TransformOptions
        {
            Transform = new ByteTransform(new byte[] { 0xC0 })
        };

    public override TransformOptions KeyProvider => keyProvider;

    /// <summary>
    /// Loads the parameter file on every call, then passes the loaded file's ToLogParams this
    /// profile's EcuType (Ecm) and the given selector.
    /// </summary>
    public override LogParam[] LoadLogParams(string selector)
    {
        var xmlFile = XmlLogParamsFile.Load(ResourceText.GetString(45427));
        return xmlFile.ToLogParams(EcuType, selector);
    }

    public override Type ProtocolType => typeof(FlashSession2);

    public override int RetryCount => 2097152;

    public override int ReadDelay => 300;
}

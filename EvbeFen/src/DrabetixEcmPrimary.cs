/*
 * Defines an engine controller profile purely through overridden properties: two-byte commands
 * starting with 0x21, seed-key and VIN-match requirements, Stage7 checksums, Control access, and a
 * reader context, segment map and key transform built on the byte 0xC0. Fields are built once per
 * instance and shared by all readers; DrabetixEcmPrimaryVariant inherits all of it.
 */
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

internal class DrabetixEcmPrimary : EcuDefinition
{
    /// <summary>
    /// Limits shared with the other Drabetix ECM profiles; MaxSize is Timeout plus 8 (2016 + 8 =
    /// 2024).
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions
    {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 2016,
        MaxSize = 2024
    };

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
    /// Returned by reference from the command properties, so these bytes must stay unchanged by
    /// callers.
    /// </summary>
    private readonly byte[] probeCommand = { 0x21, 0x3F };
    private readonly byte[] readCommand = { 0x21, 0x3E };
    private readonly byte[] writeCommand = { 0x21, 0x41 };
    private readonly byte[] resetCommand = { 0x21, 0x70 };

    public override string DisplayName => ResourceText.GetString(46037);

    public override string ShortName => ResourceText.GetString(46020);

    public override EcuType EcuType => EcuType.Ecm;

    public override string FamilyName => ResourceText.GetString(46006);

    public override bool RequiresSeedKey => true;

    public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.DrabetixPartNumber;

    public override bool HasCalibrationId => true;

    public override VinType VinFormat => VinType.Drabetix;

    public override TransferOptions MemoryLayout => memoryLayout;

    /// <summary>
    /// Expression body, so a fresh interpreter over 0x81 is made each time this is read.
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

    public override string DefaultLabel => ResourceText.GetString(45999);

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
    /// Reads the parameter file on each call with no caching here, then converts it for EcuType Ecm
    /// and the given selector; the variant subclass reuses this same file.
    /// </summary>
    public override LogParam[] LoadLogParams(string selector)
    {
        var xmlFile = XmlLogParamsFile.Load(ResourceText.GetString(45963));
        return xmlFile.ToLogParams(EcuType, selector);
    }
}

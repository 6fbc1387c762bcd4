/*
 * Provides an engine controller profile as fixed property values; apart from ProbeHandler, which
 * builds a new interpreter on each read, and LoadLogParams, which reads an XML file, each property
 * returns a constant, a resource string or an object built once per instance.
 */
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

/// <summary>
/// Same settings as DrabetixEcmPrimary except for the Stage5 checksum scheme, Write access mode and
/// its own resource strings and parameter file.
/// </summary>
internal class DrabetixEcmSecondary : EcuDefinition
{
    /// <summary>
    /// Identical to the limits in the other Drabetix profiles and BaseEcuProfile, so a change here
    /// alone would make this profile diverge from them.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions
    {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 2016,
        MaxSize = 2024
    };

    /// <summary>
    /// All five reader values are 1 with format byte 0xC0, matching the other Drabetix profiles;
    /// one instance serves every AccessConfig read.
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
    /// Same command bytes as the Primary and Extended profiles; the arrays are shared by reference,
    /// so callers must leave their bytes unchanged.
    /// </summary>
    private readonly byte[] probeCommand = { 0x21, 0x3F };
    private readonly byte[] readCommand = { 0x21, 0x3E };
    private readonly byte[] writeCommand = { 0x21, 0x41 };
    private readonly byte[] resetCommand = { 0x21, 0x70 };

    public override string DisplayName => ResourceText.GetString(45936);

    public override string ShortName => ResourceText.GetString(45921);

    public override EcuType EcuType => EcuType.Ecm;

    public override string FamilyName => ResourceText.GetString(45905);

    public override bool RequiresSeedKey => true;

    public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.DrabetixPartNumber;

    public override bool HasCalibrationId => true;

    public override VinType VinFormat => VinType.Drabetix;

    public override TransferOptions MemoryLayout => memoryLayout;

    public override ProtocolInterpreter ProbeHandler => new ProtocolInterpreter(new byte[] { 0x81 });

    public override bool RequiresVinMatch => true;

    public override ReaderContext AccessConfig => accessConfig;

    public override byte[] ProbeCommand => probeCommand;

    public override byte[] ReadCommand => readCommand;

    public override byte[] WriteCommand => writeCommand;

    public override byte[] ResetCommand => resetCommand;

    public override bool SupportsFlash => true;

    public override Stage ChecksumScheme => Stage.Stage5;

    public override bool SupportsDataRead => true;

    public override RequestKind AccessMode => RequestKind.Write;

    public override string DefaultLabel => ResourceText.GetString(45910);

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
    /// Loads the parameter file named by this profile's own resource string on each call and hands
    /// ToLogParams the Ecm type and the selector.
    /// </summary>
    public override LogParam[] LoadLogParams(string selector)
    {
        var xmlFile = XmlLogParamsFile.Load(ResourceText.GetString(45874));
        return xmlFile.ToLogParams(EcuType, selector);
    }
}

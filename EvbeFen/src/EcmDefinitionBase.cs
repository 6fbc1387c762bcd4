/*
 * Holds the settings shared by its derived ECM profiles, which add DisplayName, RetryCount and
 * ReadDelay. Every getter returns a constant, a ResourceText string looked up by numeric id, or a
 * readonly field built once per instance. LoadLogParams is the one member that does work, reading
 * an XML parameter file each time it is called. Seed-key access and VIN match are reported as
 * required, and a calibration id as present.
 */
using EvbeFen;
using EvbeFen.Logging;

internal abstract class EcmDefinitionBase : EcuDefinition
{
    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(34168);
        }
    }

    public override EvbeFen.EcuType EcuType
    {
        get
        {
            return EvbeFen.EcuType.Ecm;
        }
    }

    public override string FamilyName
    {
        get
        {
            return ResourceText.GetString(34166);
        }
    }

    public override bool RequiresSeedKey
    {
        get
        {
            return true;
        }
    }

    public override CalibrationIdType CalibrationIdFormat
    {
        get
        {
            return CalibrationIdType.ObdStandardFirst6;
        }
    }

    public override bool HasCalibrationId
    {
        get
        {
            return true;
        }

    }

    public override VinType VinFormat
    {
        get
        {
            return VinType.ObdStandard;
        }
    }

    private readonly TransferOptions memoryLayout = new TransferOptions() { IsEnabled = false, IsAuthenticated = false, Timeout = 2016, MaxSize = 2024 };

    public override TransferOptions MemoryLayout
    {
        get
        {
            return memoryLayout;
        }

    }

    public override bool RequiresVinMatch
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The four command arrays share the bytes 0x22 and 63 and differ only in the last byte. Each
    /// getter returns the same array, so writing into it changes the command for later callers.
    /// </summary>
    private readonly byte[] probeCommand = new byte[] { 0x22, 63, 63 };
    public override byte[] ProbeCommand
    {
        get
        {
            return probeCommand;
        }
    }

    private readonly byte[] readCommand = new byte[] { 0x22, 63, 62 };
    public override byte[] ReadCommand
    {
        get
        {
            return readCommand;
        }

    }

    private readonly byte[] writeCommand = new byte[] { 0x22, 63, 65 };
    public override byte[] WriteCommand
    {
        get
        {
            return writeCommand;
        }
    }

    private readonly byte[] resetCommand = new byte[] { 0x22, 63, 0x70 };
    public override byte[] ResetCommand
    {
        get
        {
            return resetCommand;
        }
    }

    public override bool SupportsFlash
    {
        get
        {
            return true;
        }
    }

    public override Stage ChecksumScheme
    {
        get
        {
            return Stage.Stage3;
        }
    }

    public override bool SupportsDataRead
    {
        get
        {
            return true;
        }
    }

    public override RequestKind AccessMode
    {
        get
        {
            return RequestKind.Write;
        }
    }

    public override string DefaultLabel
    {
        get
        {
            return ResourceText.GetString(34159);
        }
    }

    /// <summary>
    /// Built once and shared by every KeyProvider read; the logged ECM base uses a different single
    /// byte.
    /// </summary>
    private readonly TransformOptions keyProvider = new TransformOptions() { Transform = new ByteTransform(new byte[] { 0x81 }) };
    public override TransformOptions KeyProvider
    {
        get
        {
            return keyProvider;
        }
    }

    /// <summary>
    /// Loads the XML file named by resource 34120 on every call, with no caching, then has it build
    /// LogParam entries for EcuType.Ecm and the caller's identifier. Load errors are not caught
    /// here and reach the caller.
    /// </summary>
    public override LogParam[] LoadLogParams(string identifier)
    {
        var logParamsFile = EvbeFen.XmlFiles.XmlLogParamsFile.Load(ResourceText.GetString(34120));
        var logParams = logParamsFile.ToLogParams(EcuType, identifier);
        return logParams;
    }
}

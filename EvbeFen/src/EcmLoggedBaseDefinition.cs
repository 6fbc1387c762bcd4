/*
 * Abstract ECM profile whose subclasses supply DisplayName, ShortName and LoadLogParams. It
 * reports seed-key access and VIN match as required, OBD-standard VIN and first-six calibration id
 * formats, checksum Stage7 and RequestKind.Control. Each array and options object is built once
 * per instance and returned by reference.
 */
using EvbeFen;
using EvbeFen.Logging;

internal abstract class EcmLoggedBaseDefinition : EcuDefinition
{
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
            return ResourceText.GetString(35406);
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

    /// <summary>
    /// Transfer values match EcmDefinitionBase, but this instance belongs to this object alone.
    /// </summary>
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
    /// Two-byte commands sharing the first byte 0x22, where EcmDefinitionBase uses three-byte
    /// forms. Callers receive this same array each time, so writes into it persist.
    /// </summary>
    private readonly byte[] probeCommand = new byte[] { 0x22, 63 };
    public override byte[] ProbeCommand
    {
        get
        {
            return probeCommand;
        }
    }

    private readonly byte[] readCommand = new byte[] { 0x22, 62 };
    public override byte[] ReadCommand
    {
        get
        {
            return readCommand;
        }

    }

    private readonly byte[] writeCommand = new byte[] { 0x22, 0x41 };
    public override byte[] WriteCommand
    {
        get
        {
            return writeCommand;
        }
    }

    private readonly byte[] resetCommand = new byte[] { 0x22, 0xff };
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

    /// <summary>
    /// Stage7 here, where EcmDefinitionBase uses Stage3.
    /// </summary>
    public override Stage ChecksumScheme
    {
        get
        {
            return Stage.Stage7;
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
            return RequestKind.Control;
        }
    }

    /// <summary>
    /// Single-byte transform built once per instance; its byte differs from the 0x81 used by
    /// EcmDefinitionBase.
    /// </summary>
    private readonly TransformOptions keyProvider = new TransformOptions() { Transform = new ByteTransform(new byte[] { 3 }) };
    public override TransformOptions KeyProvider
    {
        get
        {
            return keyProvider;
        }
    }
}

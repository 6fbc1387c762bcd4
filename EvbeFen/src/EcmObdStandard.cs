/*
 * Standalone ECM definition that sets the ECM settings itself rather than inheriting them from
 * EcmCommandSetBase. These are seed-key access, VIN matching, OBD-standard calibration IDs and VIN
 * format, three-byte commands, Stage3 checksums and read access. It also sets a flasher protocol
 * type and loads its own logging parameters.
 */
using System;
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

internal class EcmObdStandard : EcuDefinition {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46912);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46910);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Ecm;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(46895);
        }
    }

    public override bool RequiresSeedKey {
        get {
            return true;
        }
    }

    public override CalibrationIdType CalibrationIdFormat {
        get {
            return CalibrationIdType.ObdStandard;
        }
    }

    /// <summary>
    /// It is the only definition in this document that turns on HasCalibrationId and sets a
    /// VinFormat.
    /// </summary>
    public override bool HasCalibrationId {
        get {
            return true;
        }
    }

    public override VinType VinFormat {
        get {
            return VinType.ObdStandard;
        }
    }

    public override TransferOptions MemoryLayout {
        get {
            return memoryLayout;
        }
    }

    public override bool RequiresVinMatch {
        get {
            return true;
        }
    }

    public override ReaderContext AccessConfig {
        get {
            return accessConfig;
        }
    }

    public override byte[] ProbeCommand {
        get {
            return probeCommand;
        }
    }

    public override byte[] ReadCommand {
        get {
            return readCommand;
        }
    }

    public override byte[] WriteCommand {
        get {
            return writeCommand;
        }
    }

    public override byte[] ResetCommand {
        get {
            return resetCommand;
        }
    }

    public override bool SupportsFlash {
        get {
            return true;
        }
    }

    public override Stage ChecksumScheme {
        get {
            return Stage.Stage3;
        }
    }

    public override bool SupportsDataRead {
        get {
            return true;
        }
    }

    public override RequestKind AccessMode {
        get {
            return RequestKind.Read;
        }
    }

    public override string DefaultLabel {
        get {
            return ResourceText.GetString(46884);
        }
    }

    /// <summary>
    /// Loads the XML file afresh on every call and passes this definition's Ecm type together with
    /// the variant to select entries.
    /// </summary>
    public override LogParam[] LoadLogParams(string variant) {
        return XmlLogParamsFile.Load(ResourceText.GetString(46848)).ToLogParams(EcuType, variant);
    }

    /// <summary>
    /// 0x140000 is 1310720; EcmWithLog uses 0x100000 and EcmWideLog uses 0x180000.
    /// </summary>
    public override int RetryCount {
        get {
            return 0x140000;
        }
    }

    /// <summary>
    /// Returns the type, not an instance, so the caller decides how and when an EcuFlasher is
    /// created.
    /// </summary>
    public override Type ProtocolType {
        get {
            return typeof (EcuFlasher);
        }
    }

    public override int ReadDelay {
        get {
            return 0xe1;
        }
    }

    /// <summary>
    /// Timeout 0x7e0 and MaxSize 0x7e8; TcmModule uses the next values, 0x7e1 and 0x7e9.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 0x7e0,
        MaxSize = 0x7e8
    };

    private readonly ReaderContext accessConfig = new ReaderContext {
        Offset = 1,
        Length = 1,
        Stride = 1,
        Count = 0
    };

    /// <summary>
    /// These end with the same bytes as the EcmCommandSetBase commands (0x3f, 0x3e, 0x41, 0x70),
    /// but each is preceded here by 0x22, 0x3f instead of 0xb0. The arrays are handed out directly,
    /// not copied.
    /// </summary>
    private readonly byte[] probeCommand = {0x22, 0x3f, 0x3f};

    private readonly byte[] readCommand = {0x22, 0x3f, 0x3e};

    private readonly byte[] writeCommand = {0x22, 0x3f, 0x41};

    private readonly byte[] resetCommand = {0x22, 0x3f, 0x70};
}

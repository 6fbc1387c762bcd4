/*
 * Base for ECM definitions that share a fixed command set. It marks the unit as an ECM that needs
 * seed-key access and VIN matching, and it uses OBD-standard calibration IDs. It also exposes four
 * two-byte commands that derived classes inherit unchanged.
 */
using EvbeFen;

internal abstract class EcmCommandSetBase : EcuDefinition {
    public override EcuType EcuType {
        get {
            return EcuType.Ecm;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(46785);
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

    public override string[] AliasNames {
        get {
            return aliasNames;
        }
    }

    public override bool RequiresVinMatch {
        get {
            return true;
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

    private readonly string[] aliasNames = new string[] {
        ResourceText.GetString(46790),
    };

    /// <summary>
    /// Each command getter returns its array itself, so a caller that edits the bytes changes them
    /// for every later use on this instance. All four commands start with 0xb0; EcmObdStandard
    /// reuses their second bytes after a 0x22, 0x3f prefix.
    /// </summary>
    private readonly byte[] probeCommand = {0xb0, 0x3f};

    private readonly byte[] readCommand = {0xb0, 0x3e};

    private readonly byte[] writeCommand = {0xb0, 0x41};

    private readonly byte[] resetCommand = {0xb0, 0x70};

    protected EcmCommandSetBase() {
    }
}

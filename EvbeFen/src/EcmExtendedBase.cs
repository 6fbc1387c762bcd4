/*
 * Extends the ECM command set with two connection profiles, protocol handlers for probing and
 * reading, Stage1 checksums and read access. It also maps one parameter name to another through
 * NormalizeValue, producing the same target name that EcmLogParams uses when it fixes loaded read
 * methods.
 */
using EvbeFen;

internal abstract class EcmExtendedBase : EcmCommandSetBase {
    public override int BaudRate {
        get {
            // 0x28a0 is 10400 baud, used with connectionSettings.
            return 0x28a0;
        }
    }

    public override AccessOptions ConnectionSettings {
        get {
            return connectionSettings;
        }
    }

    /// <summary>
    /// 0x12c0 (4800) goes with defaultConnectionSettings; SsmEcm uses this same rate with identical
    /// settings as its main connection.
    /// </summary>
    public override int DefaultBaudRate {
        get {
            return 0x12c0;
        }
    }

    public override AccessOptions DefaultConnectionSettings {
        get {
            return defaultConnectionSettings;
        }
    }

    public override ProtocolInterpreter ProbeHandler {
        get {
            return probeHandler;
        }
    }

    public override ProtocolInterpreter ReadHandler {
        get {
            return readHandler;
        }
    }

    public override bool SupportsFlash {
        get {
            return true;
        }
    }

    public override Stage ChecksumScheme {
        get {
            return Stage.Stage1;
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
            return ResourceText.GetString(46761);
        }
    }

    /// <summary>
    /// Only an exact match of NameFor768 is replaced by NameFor257, and any other string is
    /// returned as given. Calling it twice therefore gives the same result as calling it once.
    /// </summary>
    public override string NormalizeValue(string value) {
        if (value != ParameterNames.NameFor768) {
            return value;
        }

        return ParameterNames.NameFor257;
    }

    private readonly AccessOptions connectionSettings = new AccessOptions {
        Kind = TransferMode.ReadWrite,
        Version = 0x33,
        Flags = 0xf1
    };

    private readonly AccessOptions defaultConnectionSettings = new AccessOptions {
        Kind = TransferMode.Write,
        IsFinal = true,
        Version = 0x10,
        Flags = 0xf0
    };

    /// <summary>
    /// Both handlers are created once per definition object, and the same instances are returned on
    /// every read of ProbeHandler and ReadHandler.
    /// </summary>
    private readonly ProtocolInterpreter probeHandler = new SimpleRequestProcessor();

    private readonly ProtocolInterpreter readHandler = new ResponseWarningProcessor();

    protected EcmExtendedBase() {
    }
}

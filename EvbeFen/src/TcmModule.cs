/*
 * Defines the transmission module on AuxDefinitionBase and overrides more of the base than the
 * other auxiliary definitions do. It uses Stage4 checksums as AbsModule does, read access instead
 * of write, and a segment map with its own channel.
 */
using EvbeFen;

internal class TcmModule : AuxDefinitionBase {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46262);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46244);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Tcm;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(46229);
        }
    }

    public override bool RequiresSeedKey {
        get {
            return false;
        }
    }

    public override TransferOptions MemoryLayout {
        get {
            return memoryLayout;
        }
    }

    public override Stage ChecksumScheme {
        get {
            return Stage.Stage4;
        }
    }

    /// <summary>
    /// Read here, while AuxDefinitionBase and every other auxiliary subclass keep Write.
    /// </summary>
    public override RequestKind AccessMode {
        get {
            return RequestKind.Read;
        }
    }

    public override FrameConfig SegmentMap {
        get {
            return segmentMap;
        }
    }

    private readonly TransferOptions memoryLayout = new TransferOptions {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 0x7e1,
        MaxSize = 0x7e9
    };

    /// <summary>
    /// Sets only Channel to 176, leaving IsExtended at its default rather than the true value that
    /// AuxDefinitionBase and AbsModule set.
    /// </summary>
    private readonly FrameConfig segmentMap = new FrameConfig {
        Channel = 176
    };
}

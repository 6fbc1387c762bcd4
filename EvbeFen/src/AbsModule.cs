/*
 * Describes the ABS module on top of AuxDefinitionBase. It keeps the base class's flash, data-read
 * and write-access settings, replaces the checksum scheme and segment map, and adds an alias list,
 * all held as fixed values per instance.
 */
using EvbeFen;

internal class AbsModule : AuxDefinitionBase {
    public override string DisplayName {
        get {
            return ResourceText.GetString(47102);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(47084);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Abs;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(47069);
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

    /// <summary>
    /// Overrides the base Stage9; TcmModule is the only other definition here that picks Stage4.
    /// </summary>
    public override Stage ChecksumScheme {
        get {
            return Stage.Stage4;
        }
    }

    public override FrameConfig SegmentMap {
        get {
            return segmentMap;
        }
    }

    public override string[] AliasNames {
        get {
            return aliasNames;
        }
    }

    private readonly TransferOptions memoryLayout = new TransferOptions {
        IsEnabled = false,
        IsAuthenticated = false,
        Timeout = 0x7b0,
        MaxSize = 0x7b8
    };

    /// <summary>
    /// This is a separate field because the base segmentMap is private; unlike the base map it also
    /// sets Channel to 128, while IsExtended stays true as in the base.
    /// </summary>
    private readonly FrameConfig segmentMap = new FrameConfig {
        Channel = 128,
        IsExtended = true
    };

    private readonly string[] aliasNames = new string[] {
        ResourceText.GetString(47045),
    };
}

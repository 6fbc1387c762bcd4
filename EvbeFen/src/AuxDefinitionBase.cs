/// <summary>
/// Holds the settings shared by the ABS, TCM and auxiliary module definitions: flash and data
/// reading both on, Stage9 checksums, write access, an extended segment map and a common label.
/// Subclasses supply names, type and memory layout, and may override the rest.
/// </summary>
internal abstract class AuxDefinitionBase : EcuDefinition {
    public override bool SupportsFlash {
        get {
            return true;
        }
    }

    public override Stage ChecksumScheme {
        get {
            return Stage.Stage9;
        }
    }

    public override bool SupportsDataRead {
        get {
            return true;
        }
    }

    public override RequestKind AccessMode {
        get {
            return RequestKind.Write;
        }
    }

    public override FrameConfig SegmentMap {
        get {
            return segmentMap;
        }
    }

    public override string DefaultLabel {
        get {
            return ResourceText.GetString(46976);
        }
    }

    private readonly FrameConfig segmentMap = new FrameConfig {
        IsExtended = true,
    };

    protected AuxDefinitionBase() {
    }
}

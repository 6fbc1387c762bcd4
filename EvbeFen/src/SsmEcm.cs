/*
 * ECM definition that uses SSM calibration IDs and a single 0x12c0 connection profile and needs
 * seed-key access. It turns off both flashing and data reading while still offering logging
 * parameters and extra names. It derives straight from EcuDefinition, so it shares no code with
 * the ECM base classes.
 */
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

internal class SsmEcm : EcuDefinition {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46736);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46735);
        }
    }

    public override EcuType EcuType {
        get {
            return EcuType.Ecm;
        }
    }

    public override string FamilyName {
        get {
            return ResourceText.GetString(46717);
        }
    }

    public override bool RequiresSeedKey {
        get {
            return true;
        }
    }

    public override CalibrationIdType CalibrationIdFormat {
        get {
            return CalibrationIdType.SSM;
        }
    }

    public override string[] AliasNames {
        get {
            return aliasNames;
        }
    }

    public override int BaudRate {
        get {
            return 0x12c0;
        }
    }

    public override AccessOptions ConnectionSettings {
        get {
            return connectionSettings;
        }
    }

    /// <summary>
    /// Flash and data read are both off, unlike EcmObdStandard and EcmExtendedBase, which enable
    /// both.
    /// </summary>
    public override bool SupportsFlash {
        get {
            return false;
        }
    }

    public override bool SupportsDataRead {
        get {
            return false;
        }
    }

    public override string DefaultLabel {
        get {
            return ResourceText.GetString(46706);
        }
    }

    /// <summary>
    /// Logging stays available even with flashing off; the variant picks entries from the XML file,
    /// which is loaded anew on each call.
    /// </summary>
    public override LogParam[] LoadLogParams(string variant) {
        return XmlLogParamsFile.Load(ResourceText.GetString(46685)).ToLogParams(EcuType, variant);
    }

    public override string[] AdditionalNames {
        get {
            return additionalNames;
        }
    }

    private readonly string[] aliasNames = new string[] {
        ResourceText.GetString(46670),
    };

    /// <summary>
    /// Its values are identical to EcmExtendedBase.defaultConnectionSettings and are paired here
    /// with the same 0x12c0 rate.
    /// </summary>
    private readonly AccessOptions connectionSettings = new AccessOptions {
        Kind = TransferMode.Write,
        IsFinal = true,
        Version = 0x10,
        Flags = 0xf0
    };

    private readonly string[] additionalNames = new string[] {
        ResourceText.GetString(46641),
    };
}

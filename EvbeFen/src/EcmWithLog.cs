/*
 * ECM profile on BaseEcuProfile that supplies names, a label, one additional name and a retry
 * count. It loads logging parameters for the given variant from an XML file named by a resource
 * string.
 */
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

internal class EcmWithLog : BaseEcuProfile {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46208);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46187);
        }
    }

    public override string DefaultLabel {
        get {
            return ResourceText.GetString(46164);
        }
    }

    /// <summary>
    /// Nothing is cached: every call reads and parses the file again.
    /// </summary>
    public override LogParam[] LoadLogParams(string variant) {
        return XmlLogParamsFile.Load(ResourceText.GetString(46133)).ToLogParams(EcuType, variant);
    }

    public override string[] AdditionalNames {
        get {
            return additionalNames;
        }
    }

    public override int RetryCount {
        get {
            return 0x100000;
        }
    }

    private readonly string[] additionalNames = new string[] {
        ResourceText.GetString(46109),
    };
}

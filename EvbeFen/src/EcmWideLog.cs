/*
 * ECM profile built on BaseEcuProfile that adds its names and label, a key transform and a retry
 * count of 0x180000. Its logging parameters are read from an XML file, named by a resource string,
 * on each call.
 */
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

internal class EcmWideLog : BaseEcuProfile {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46458);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46433);
        }
    }

    public override string DefaultLabel {
        get {
            return ResourceText.GetString(46422);
        }
    }

    public override TransformOptions KeyProvider {
        get {
            return keyProvider;
        }
    }

    public override LogParam[] LoadLogParams(string variant) {
        return XmlLogParamsFile.Load(ResourceText.GetString(46391)).ToLogParams(EcuType, variant);
    }

    public override int RetryCount {
        get {
            return 0x180000;
        }
    }

    /// <summary>
    /// The transform is built from a single-byte array holding 0x03, created once per instance.
    /// </summary>
    private readonly TransformOptions keyProvider = new TransformOptions {
        Transform = new ByteTransform(new byte[] {0x03})
    };
}

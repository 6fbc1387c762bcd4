/*
 * ECM definition that loads its logging parameters from an XML file named by a resource string.
 * Before returning them it rewrites one read method to the same name that
 * EcmExtendedBase.NormalizeValue produces, and it adds its own names and label.
 */
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

internal class EcmLogParams : EcmExtendedBase {
    public override string DisplayName {
        get {
            return ResourceText.GetString(46082);
        }
    }

    public override string ShortName {
        get {
            return ResourceText.GetString(46575);
        }
    }

    public override string DefaultLabel {
        get {
            return ResourceText.GetString(46538);
        }
    }

    public override LogParam[] LoadLogParams(string variant) {
        LogParam[] logParams = XmlLogParamsFile.Load(ResourceText.GetString(46507)).ToLogParams(EcuType, variant);
        // Edits the loaded objects in place and returns the same array; entries whose ReadMethod
        // is anything other than NameFor16900 are left alone.
        foreach (LogParam logParam in logParams) {
            if (logParam.ReadMethod != ParameterNames.NameFor16900) {
                continue;
            }

            logParam.ReadMethod = ParameterNames.NameFor257;
        }

        return logParams;
    }

    public override string[] AdditionalNames {
        get {
            return additionalNames;
        }
    }

    private readonly string[] additionalNames = new string[] {
        ResourceText.GetString(46483),
    };
}

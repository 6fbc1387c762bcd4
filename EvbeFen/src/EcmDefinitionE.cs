/*
 * Defines a standalone EcuType.Ecm profile directly on EcuDefinition instead of on the shared ECM
 * bases. Anything it does not override, including the command arrays, KeyProvider and
 * RequiresVinMatch, therefore comes from EcuDefinition itself. It reports
 * CalibrationIdType.ObdStandard rather than the ObdStandardFirst6 used by those bases, along with
 * checksum Stage7 and RequestKind.Control access.
 */
using EvbeFen;
using EvbeFen.Logging;

internal class EcmDefinitionE : EcuDefinition
{
    public override string DisplayName
    {
        get
        {
            return ResourceText.GetString(35533);
        }
    }

    public override string ShortName
    {
        get
        {
            return ResourceText.GetString(35518);
        }
    }

    public override EvbeFen.EcuType EcuType
    {
        get
        {
            return EvbeFen.EcuType.Ecm;
        }
    }

    public override string FamilyName
    {
        get
        {
            return ResourceText.GetString(35490);
        }
    }

    public override bool RequiresSeedKey
    {
        get
        {
            return true;
        }
    }

    public override CalibrationIdType CalibrationIdFormat
    {
        get
        {
            return CalibrationIdType.ObdStandard;
        }
    }

    public override bool HasCalibrationId
    {
        get
        {
            return true;
        }

    }

    public override VinType VinFormat
    {
        get
        {
            return VinType.ObdStandard;
        }
    }

    /// <summary>
    /// Same transfer values as the ECM bases, but a separate instance owned by this object.
    /// </summary>
    private readonly TransferOptions memoryLayout = new TransferOptions() { IsEnabled = false, IsAuthenticated = false, Timeout = 2016, MaxSize = 2024 };

    public override TransferOptions MemoryLayout
    {
        get
        {
            return memoryLayout;
        }

    }

    public override bool SupportsFlash
    {
        get
        {
            return true;
        }
    }

    public override Stage ChecksumScheme
    {
        get
        {
            return Stage.Stage7;
        }
    }

    public override bool SupportsDataRead
    {
        get
        {
            return true;
        }
    }

    public override RequestKind AccessMode
    {
        get
        {
            return RequestKind.Control;
        }
    }

    /// <summary>
    /// Reads the XML file named by resource 35483 anew on every call and converts it for
    /// EcuType.Ecm and the given identifier.
    /// </summary>
    public override LogParam[] LoadLogParams(string identifier)
    {
        var logParamsFile = EvbeFen.XmlFiles.XmlLogParamsFile.Load(ResourceText.GetString(35483));
        var logParams = logParamsFile.ToLogParams(EcuType, identifier);
        return logParams;
    }
}

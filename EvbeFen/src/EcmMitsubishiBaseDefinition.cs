/*
 * Abstract ECM profile that does not override ChecksumScheme, AccessMode or the display texts,
 * which its variants set. It reports its own CalibrationIdType and VinType values rather than the
 * OBD-standard ones of the other ECM bases. It does not override RequiresVinMatch or the command
 * arrays, so those come from EcuDefinition.
 */
using EvbeFen;
using EvbeFen.Logging;

internal abstract class EcmMitsubishiBaseDefinition : EcuDefinition
{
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
            return ResourceText.GetString(35066);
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
            return CalibrationIdType.MitsubishiHwSwPartNumber;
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
            return VinType.VehicleManufacturerEcuSoftwareNumber;
        }
    }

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

    public override bool SupportsDataRead
    {
        get
        {
            return true;
        }
    }

    public override string DefaultLabel
    {
        get
        {
            return ResourceText.GetString(35059);
        }
    }

    /// <summary>
    /// Same single byte as EcmDefinitionBase's transform, but a separate instance per object.
    /// </summary>
    private readonly TransformOptions keyProvider = new TransformOptions() { Transform = new ByteTransform(new byte[] { 0x81 }) };
    public override TransformOptions KeyProvider
    {
        get
        {
            return keyProvider;
        }
    }

    /// <summary>
    /// Loads the XML file named by resource 35027 on every call; every variant inherits this method
    /// and so reads the same file.
    /// </summary>
    public override LogParam[] LoadLogParams(string identifier)
    {
        var logParamsFile = EvbeFen.XmlFiles.XmlLogParamsFile.Load(ResourceText.GetString(35027));
        var logParams = logParamsFile.ToLogParams(EcuType, identifier);
        return logParams;
    }
}

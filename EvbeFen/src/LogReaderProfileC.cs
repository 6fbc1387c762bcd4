/*
 * Logging profile on EcmBaseProfile that adds PrimaryStringMap, log frame settings, a 1572864-byte
 * block limit and log parameters loaded from an XML file on each call.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;

internal class LogReaderProfileC : EcmBaseProfile
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(77887);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(77935);
        }
    }

    public override Type ModuleType
    {
        get
        {
            return typeof(PrimaryStringMap);
        }
    }

    public override ProtocolSettings LogSettings
    {
        get
        {
            return this.logSettings;
        }
    }

    public override LogParam[] GetLogParams(string key)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(79618)).ToLogParams(this.EcuType, key);
    }

    public override int MaxBlockSize
    {
        get
        {
            return 1572864;
        }
    }

    /// <summary>
    /// The validator is built with the single byte 3, as in EcmProfileBase3. Enabled is not set
    /// here, so it keeps the ProtocolSettings default.
    /// </summary>
    private readonly ProtocolSettings logSettings = new ProtocolSettings
    {
        Validator = new FrameValidator(new byte[]
        {
            3
        })
    };
}

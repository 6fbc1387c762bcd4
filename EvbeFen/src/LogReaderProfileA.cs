/*
 * Logging profile on EcmBaseProfile that supplies names and PrimaryStringMap as module type. It
 * also gives one log field name, a 1048576-byte block limit and log parameters read from an XML
 * file on each call.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;

internal class LogReaderProfileA : EcmBaseProfile
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(78634);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(78791);
        }
    }

    public override Type ModuleType
    {
        get
        {
            return typeof(PrimaryStringMap);
        }
    }

    public override LogParam[] GetLogParams(string key)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(78823)).ToLogParams(this.EcuType, key);
    }

    public override string[] LogFieldNames
    {
        get
        {
            return this.logFieldNames;
        }
    }

    public override int MaxBlockSize
    {
        get
        {
            return 1048576;
        }
    }

    /// <summary>
    /// Created once per instance; LogFieldNames returns this same array.
    /// </summary>
    private readonly string[] logFieldNames = new string[]
    {
        StringTable.GetString(78372)
    };
}

/*
 * Logging profile on SsmSeedBase whose log parameters come from an XML file and are then adjusted.
 * Any parameter whose ReadMethod equals ErrorMessages.Message16900 is switched to Message257
 * before the list is returned.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;

internal class LogReaderProfileB : SsmSeedBase
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(78460);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(78545);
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
        LogParam[] logParams = EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(78166)).ToLogParams(this.EcuType, key);
        // Parameters with any other ReadMethod pass through unchanged, and an empty array is
        // returned as it is.
        for (int i = 0; i < logParams.Length; i++)
        {
            LogParam logParam = logParams[i];
            if (logParam.ReadMethod == ErrorMessages.Message16900)
            {
                logParam.ReadMethod = ErrorMessages.Message257;
            }
        }
        return logParams;
    }

    public override string[] LogFieldNames
    {
        get
        {
            return this.logFieldNames;
        }
    }

    /// <summary>
    /// A single field name, built once per instance and returned by reference.
    /// </summary>
    private readonly string[] logFieldNames = new string[]
    {
        StringTable.GetString(78323)
    };
}

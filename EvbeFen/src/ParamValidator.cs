/*
 * Checks that every parameter reference in a profile names a known log parameter. The constructor
 * stores each parameter's ECU type, name and display unit as one tuple in a set, and a reference
 * passes only when all three match one tuple. A profile with no references validates as true,
 * because All returns true when there are no items.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;

using EvbeFen;
using EvbeFen.Logging;

class ParamValidator
{
    private readonly HashSet<(EcuType, string, string)> mKnownParams;

    public ParamValidator(LogParam[] logParams)
    {
        if (logParams == null)
            throw new ArgumentNullException(StringTable.GetString(63994));

        mKnownParams = new HashSet<(EcuType, string, string)>();
        foreach (LogParam param in logParams)
        {
            mKnownParams.Add((param.EcuType, param.Name, param.DisplayUnitString));
        }
    }

    public bool ValidateFile(string path)
    {
        LogProfile profile = LogProfile.Load(path);
        return Validate(profile);
    }

    public bool Validate(LogProfile profile)
    {
        return profile.ParamRefs.All(ContainsParam);
    }

    public bool ContainsParam(ParamRef paramRef)
    {
        return mKnownParams.Contains((paramRef.EcuType, paramRef.Name, paramRef.Unit));
    }
}

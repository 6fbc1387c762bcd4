using System;
using System.Collections.Generic;

internal abstract class ConfigurationBase
{
    protected void MergeEntries(Dictionary<string, string> entries)
    {
        // With nothing stored yet, the passed dictionary itself becomes the store, shared with the
        // caller.
        if (values.Count == 0)
        {
            values = entries;
            return;
        }
        foreach (KeyValuePair<string, string> keyValuePair in entries)
        {
            // Incoming keys overwrite existing values rather than throwing.
            values[keyValuePair.Key] = keyValuePair.Value;
        }
    }

    public string GetValueOrEmpty(string key)
    {
        string result;
        // Missing keys yield an empty string, not null.
        if (!values.TryGetValue(key, out result))
        {
            return string.Empty;
        }
        return result;
    }

    public static ConfigurationBase CreateByTypeName(string typeName)
    {
        // A resource-string prefix is prepended to the name; an unresolved name yields null.
        Type type = Type.GetType(ResourceText.GetString(41269) + typeName);
        if (type == null)
        {
            throw new ArgumentException(ResourceText.GetString(41248) + typeName + ResourceText.GetString(41225), ResourceText.GetString(41227));
        }
        // Needs a parameterless constructor; the cast fails for types not derived from this class.
        return (ConfigurationBase)Activator.CreateInstance(type);
    }

    private Dictionary<string, string> values = new Dictionary<string, string>();
}

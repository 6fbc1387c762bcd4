using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Finds the vehicle profiles by name: every EcuProfile class of the app, keyed by its
/// ProfileName. Each call to CreateByName builds a new profile.
/// </summary>
internal static class EcuProfileRegistry
{
    private static readonly Dictionary<string, Type> registeredTypes = new Dictionary<string, Type>();

    static EcuProfileRegistry()
    {
        foreach (Type type in typeof(EcuProfile).Assembly.GetTypes())
        {
            if (type.IsSubclassOf(typeof(EcuProfile)) && !type.IsAbstract)
            {
                registeredTypes.Add(((EcuProfile)Activator.CreateInstance(type)).ProfileName, type);
            }
        }
    }

    public static EcuProfile CreateByName(string name)
    {
        if (!registeredTypes.TryGetValue(name, out Type type))
        {
            throw new KeyNotFoundException(name);
        }
        return (EcuProfile)Activator.CreateInstance(type);
    }

    public static string[] GetRegisteredNames()
    {
        return registeredTypes.Keys.ToArray();
    }
}

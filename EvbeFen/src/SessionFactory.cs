using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The session types by key (SettingsManager registers them); a session is made with its
/// (IEcuSession, EcuProvider) constructor.
/// </summary>
internal static class SessionFactory
{
    static readonly Dictionary<string, Type> sessionTypes = new Dictionary<string, Type>();

    public static void RegisterAll(IReadOnlyDictionary<string, Type> types)
    {
        foreach (KeyValuePair<string, Type> entry in types)
            sessionTypes[entry.Key] = entry.Value;
    }

    public static BaseService Create(string key, IEcuSession vehicleInterface, EcuProvider provider)
    {
        Type type;
        if (!sessionTypes.TryGetValue(key, out type))
            throw new ArgumentException("No session is registered under " + key, nameof(key));
        return (BaseService)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { vehicleInterface, provider }, null);
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The handler types by name; a handler is made with its (IEcuConnection, EcuProfile) constructor.
/// </summary>
internal static class HandlerRegistry
{
    static readonly Dictionary<string, Type> handlerTypes = new Dictionary<string, Type>();

    public static void RegisterAll(IReadOnlyDictionary<string, Type> types)
    {
        foreach (KeyValuePair<string, Type> entry in types)
            handlerTypes[entry.Key] = entry.Value;
    }

    public static Activatable CreateHandler(string name, IEcuConnection connection, EcuProfile profile)
    {
        Type type;
        if (!handlerTypes.TryGetValue(name, out type))
            throw new ArgumentException("No handler is registered under " + name, nameof(name));
        return (Activatable)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { connection, profile }, null);
    }
}

using System;
using System.Reflection;

/// <summary>
/// Makes the LogSource for a read method: each LogSource of the app is built for the Session in turn,
/// and the first whose LookupNames name the method is handed back.
/// </summary>
internal static class HandlerFactory
{
    public static LogSource CreateHandler(string name, Session session)
    {
        foreach (Type type in typeof(LogSource).Assembly.GetTypes())
        {
            if (type.IsAbstract || !type.IsSubclassOf(typeof(LogSource)) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, new[] { typeof(Session) }) == null)
                continue;
            var candidate = (LogSource)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { session }, null);
            if (Array.IndexOf(candidate.LookupNames, name) >= 0)
                return candidate;
        }
        throw new NotSupportedException(name);
    }
}

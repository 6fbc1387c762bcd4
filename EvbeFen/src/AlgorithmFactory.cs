using System;
using System.Reflection;

/// <summary>
/// Makes the LogReaderBase for a read method: each LogReaderBase of the app is built for the Message in turn,
/// and the first whose AllowedReadMethods name the method is handed back.
/// </summary>
internal static class AlgorithmFactory
{
    public static LogReaderBase CreateAlgorithm(string name, Message message)
    {
        foreach (Type type in typeof(LogReaderBase).Assembly.GetTypes())
        {
            if (type.IsAbstract || !type.IsSubclassOf(typeof(LogReaderBase)) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, new[] { typeof(Message) }) == null)
                continue;
            var candidate = (LogReaderBase)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { message }, null);
            if (Array.IndexOf(candidate.AllowedReadMethods, name) >= 0)
                return candidate;
        }
        throw new NotSupportedException(name);
    }
}

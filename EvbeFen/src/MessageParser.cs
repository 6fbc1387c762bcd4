/*
 * Classifies and trims text messages by testing ordinal prefixes looked up from StringTable. Each
 * test stands alone, so a message can match several tests or none. The strip methods return the
 * remainder or null when nothing matches, and GetLeadingToken splits at the first colon.
 */
using System;
internal static class MessageParser
{
    public static bool IsStatusMessage(string message)
    {
        return message.StartsWith(StringTable.GetString(25017),
            StringComparison.Ordinal);
    }
    public static bool IsDataMessage(string message)
    {
        return message.StartsWith(StringTable.GetString(24996),
            StringComparison.Ordinal);
    }
    public static bool IsErrorMessage(string message)
    {
        return message.StartsWith(StringTable.GetString(25087),
            StringComparison.Ordinal);
    }
    public static bool IsControlMessage(string message)
    {
        // True if either of the two prefixes matches; the second is tested only when the first
        // fails.
        return message.StartsWith(StringTable.GetString(24604), StringComparison.Ordinal)
            || message.StartsWith(StringTable.GetString(24577), StringComparison.Ordinal);
    }
    public static string StripShortPrefix(string message)
    {
        if (message.StartsWith(StringTable.GetString(24698),
            StringComparison.Ordinal))
        {
            // Drops a fixed 4 characters whatever the looked-up prefix's length; e.g. a
            // 9-character message yields its last 5.
            return message.Substring(4,
                message.Length - 4);
        }
        return null;
    }
    public static string StripPrefix(string message)
    {
        if (message.StartsWith(StringTable.GetString(24709),
            StringComparison.Ordinal))
        {
            return message.Substring(10,
                message.Length - 10);
        }

        // Tested only when the first prefix fails; that match removes 10 characters, this one 12.
        if (message.StartsWith(StringTable.GetString(26437),
            StringComparison.Ordinal))
        {
            return message.Substring(12,
                message.Length - 12);
        }
        return null;
    }
    public static string GetLeadingToken(string message)
    {
        // Uses the first colon only: "ab:cd:e" gives "ab", and a leading colon gives an empty
        // string.
        int index = message.IndexOf(':');
        if (index == -1)
        {
            throw new ArgumentException(StringTable.GetString(26466),
                StringTable.GetString(26507));
        }
        return message.Substring(0, index);
    }
}

/*
 * Sets up a per-session trace log file and reads it back. InitializeLogging must run first: it
 * fills both path fields, moves the last session's file aside as the previous log, and registers a
 * TimestampedTraceListener on a fresh file, so Trace output is written there with a time and
 * event-type prefix. ReadCurrentLog and ReadPreviousLog return at most the last 5000 characters of
 * either file, or null when it is absent.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;


internal static class LogFile
{
    private const string LogDirectoryName = "AppLogs";
    /// <summary>
    /// Both paths stay null until InitializeLogging runs; ReadLogTail then returns null because
    /// File.Exists(null) is false.
    /// </summary>
    private static string currentLogPath;
    private static string previousLogPath;


    /// <summary>
    /// Инициализирует сборщик логов и переносит их в файл.
    /// </summary>
    public static void InitializeLogging()
    {
        var logDirPath = Path.Combine(Dispatcher.RootDirectory, ResourceText.GetString(5007));

        if (!Directory.Exists(logDirPath))
        {
            DirectoryInfo di = Directory.CreateDirectory(logDirPath);
        }

        currentLogPath = Path.Combine(logDirPath, ResourceText.GetString(4999));
        previousLogPath = Path.Combine(logDirPath, ResourceText.GetString(4968));

        // В начале сессии ренеймим старый файл на случай, если приложение сдохнет. Крашлогс заберет.
        if (File.Exists(currentLogPath))
        {
            // File.Move fails when the destination exists, so the older previous log is deleted
            // first; only one earlier session is kept.
            if (File.Exists(previousLogPath))
                File.Delete(previousLogPath);
            File.Move(currentLogPath, previousLogPath);
        }


        // FileMode.Create truncates the file, and FileShare.Read lets readers open it while this
        // listener holds its write handle.
        var sessionListener = new TimestampedTraceListener(new FileStream(currentLogPath, FileMode.Create, FileAccess.Write, FileShare.Read));

        // This message is traced before the listener is added, so it does not reach the new file.
        Trace.TraceInformation(ResourceText.GetString(4952));
        Trace.Listeners.Add(sessionListener);
        // AutoFlush pushes each entry to disk at once, so ReadLogTail and a file left by a crash
        // hold the latest lines.
        Trace.AutoFlush = true;
    }


    public static string ReadCurrentLog()
    {
        return ReadLogTail(currentLogPath);
    }

    public static string ReadPreviousLog()
    {
        return ReadLogTail(previousLogPath);
    }

    public static string GetCurrentLogPath()
    {
        return currentLogPath;
    }

    public static string GetPreviousLogPath()
    {
        return previousLogPath;
    }

    private static string ReadLogTail(string path)
    {
        if (!File.Exists(path))
            return null;
        string fileText;
        // FileShare.ReadWrite is required because the listener still has the current log open for
        // writing.
        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            fileText = new StreamReader(fs).ReadToEnd();
        const int maxLogLength = 5000;
        if (fileText.Length > maxLogLength)
        {
            int startIndex = fileText.Length - maxLogLength;

            // IndexOf finds the first divider inside the last 5000 characters, and when one exists
            // the result starts there, so it stays within that limit.
            int indexOfLastLogPageDivider = fileText.IndexOf(ResourceText.GetString(4951), startIndex, StringComparison.InvariantCulture);
            if (indexOfLastLogPageDivider != -1)
                startIndex = indexOfLastLogPageDivider + 1;

            fileText = fileText.Substring(startIndex);
        }
        return fileText;
    }
}

/// <summary>
/// https://docs.microsoft.com/en-us/dotnet/framework/debug-trace-profile/asynchronous-tracing-in-the-trace-class
/// </summary>
class TimestampedTraceListener : TextWriterTraceListener
{

    public TimestampedTraceListener(Stream writeTo) : base(writeTo) 
    {

    }

    /// <summary>
    /// Source is ignored; only the event time and type go into the prefix that each override writes
    /// before its text.
    /// </summary>
    private static string FormatPrefix(TraceEventCache eventCache, string source, TraceEventType eventType)
    {
        return string.Format(ResourceText.GetString(4937), eventCache.DateTime, eventType);
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
    {
        string writeMe = FormatPrefix(eventCache, source, eventType);
        base.WriteLine(writeMe + ResourceText.GetString(4906));
    }
    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
        string writeMe = FormatPrefix(eventCache, source, eventType);
        base.WriteLine(writeMe + message);
    }
    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
    {
        string writeMe = FormatPrefix(eventCache, source, eventType);
        base.WriteLine(writeMe + string.Format(format, args));
    }
    public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
    {
        string writeMe = FormatPrefix(eventCache, source, eventType);
        base.WriteLine(writeMe + data.ToString());
    }
    public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
    {
        string writeMe = FormatPrefix(eventCache, source, eventType);
        base.WriteLine(writeMe + string.Join(ResourceText.GetString(4889), data));
    }
}

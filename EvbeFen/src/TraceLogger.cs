/*
 * Sets up a file trace log under the documents directory, keeps the log from the previous run as a
 * second file, and reads back the tail of either file. Initialize must run first because it sets
 * both paths. Before that, the getters return null and the readers return null, because
 * File.Exists is false for a null path.
 */
using System;
using System.Diagnostics;
using System.IO;

internal static class TraceLogger
{
	private const string LogDirectoryName = "AppLogs";

	private static string currentLogPath;

	private static string previousLogPath;

	public static void Initialize()
	{
		string logDirectory = Path.Combine(AppHost.DocumentsDirectory, StringTable.GetString(13102));
		if (!Directory.Exists(logDirectory))
		{
			Directory.CreateDirectory(logDirectory);
		}
		currentLogPath = Path.Combine(logDirectory, StringTable.GetString(13215));
		previousLogPath = Path.Combine(logDirectory, StringTable.GetString(13188));
		// Last run's log replaces any older previous log, so at most two logs exist. The delete
		// comes first because File.Move throws when the destination already exists.
		if (File.Exists(currentLogPath))
		{
			if (File.Exists(previousLogPath))
			{
				File.Delete(previousLogPath);
			}
			File.Move(currentLogPath, previousLogPath);
		}
		// FileMode.Create starts an empty file. FileShare.Read lets ReadLogFile open it while the
		// listener keeps this stream open.
		FileStream fileStream = new FileStream(currentLogPath, FileMode.Create, FileAccess.Write, FileShare.Read);
		TextWriterTraceListener textWriterTraceListener = new FormattedTraceListener(fileStream);
		Trace.Listeners.Add(textWriterTraceListener);
		// AutoFlush makes each line reach the file at once, so a read during the run sees it.
		Trace.AutoFlush = true;
		Trace.TraceInformation(StringTable.GetString(13236));
	}

	public static string ReadCurrentLog()
	{
		return ReadLogFile(currentLogPath);
	}

	public static string ReadPreviousLog()
	{
		return ReadLogFile(previousLogPath);
	}

	public static string GetCurrentLogPath()
	{
		return currentLogPath;
	}

	public static string GetPreviousLogPath()
	{
		return previousLogPath;
	}

	private static string ReadLogFile(string path)
	{
		string result;
		if (!File.Exists(path))
		{
			return null;
		}
		// FileShare.ReadWrite is required because the listener still holds the current log open
		// for writing.
		FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		try
		{
			StreamReader streamReader = new StreamReader(fileStream);
			result = streamReader.ReadToEnd();
		}
		finally
		{
			if (fileStream != null)
			{
				((IDisposable)fileStream).Dispose();
			}
		}
		// Only about the last 5000 characters are returned. The cut moves past the first
		// StringTable marker at or after that point. With 12000 characters and a marker at 7040,
		// the result starts at 7041. With no marker, the cut stays at 7000.
		if (result.Length > 5000)
		{
			int start = result.Length - 5000;
			int lineBreak = result.IndexOf(StringTable.GetString(13223), start, StringComparison.InvariantCulture);
			if (lineBreak != -1)
			{
				start = lineBreak + 1;
			}
			result = result.Substring(start);
		}
		return result;
	}
}

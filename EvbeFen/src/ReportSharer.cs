/*
 * Builds Android share-chooser intents for report entries and log files. Each public entry point
 * picks a MIME type and subject, turns its inputs into content URIs and passes them to ShareUris.
 * Getting a URI for an entry first copies or writes a file into AppHost.AssetCacheDirectory, then
 * asks FileProvider for a URI to that new file. Every path except ShareText sends
 * ACTION_SEND_MULTIPLE, even for a single file.
 */
using AndroidX.Core.Content;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Linq;

internal static class ReportSharer
{
	private const string FileProviderAuthority = "com.evbefen.fileprovider";

	/// <summary>
	/// The MIME type and subject are worked out before any file is written, so an unknown kind or
	/// an empty sequence throws before anything is copied. The entries are enumerated several
	/// times, once by each helper.
	/// </summary>
	public static void ShareReports(Android.Content.Context context, IEnumerable<ValueEntry> entries)
	{
		string mimeType = GetMimeType(entries);
		string subject = GetSubject(entries);
		Android.Net.Uri[] uris = ToUris(context, entries);

		ShareUris(context, mimeType, subject, uris);
	}

	public static void ShareReport(Android.Content.Context context, ValueEntry entry)
	{
		string mimeType = GetEntryMimeType(entry);
		string subject = GetEntrySubject(entry);
		Android.Net.Uri uri = ToUri(context, entry);

		ShareUri(context, mimeType, subject, uri);
	}

	/// <summary>
	/// Produces one file through LogToUri and shares it as text/plain.
	/// </summary>
	public static void ShareFile(Android.Content.Context context, string logPath)
	{
		global::System.String mimeType = "text/plain";
		string subject = "App log";
		Android.Net.Uri uri = LogToUri(context, logPath);

		ShareUri(context, mimeType, subject, uri);
	}

	public static void ShareFiles(Android.Content.Context context, string[] logPaths)
	{
		string mimeType = "application/zip";
		string subject = "All Logs";
		Android.Net.Uri[] uris = LogsToUris(context, logPaths);

		ShareUris(context, mimeType, subject, uris);
	}

	/// <summary>
	/// Sends the text inline as EXTRA_TEXT with ACTION_SEND, so no file or URI permission is
	/// involved.
	/// </summary>
	public static void ShareText(Android.Content.Context context, string subject, string text)
	{
		Android.Content.Intent shareIntent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
		shareIntent.PutExtra(Android.Content.Intent.ExtraSubject, subject);
		shareIntent.SetType("text/plain");
		shareIntent.PutExtra(Android.Content.Intent.ExtraText, text);
		Android.Content.Intent chooserIntent = Android.Content.Intent.CreateChooser(shareIntent, "Share via...");
		context.StartActivity(chooserIntent);
	}

	/// <summary>
	/// Shares an existing file in place without copying it. FileProvider.GetUriForFile throws if
	/// the path is outside the roots the provider is configured to serve.
	/// </summary>
	public static void ShareFileAt(Android.Content.Context context, string mimeType, string subject, string filePath)
	{
		Android.Net.Uri uri = FileProvider.GetUriForFile(context, "com.evbefen.fileprovider", new Java.IO.File(filePath));
		ShareUri(context, mimeType, subject, uri);
	}

	/// <summary>
	/// Wrapping the URI in a one-element array lets single and multiple shares go through the same
	/// intent code.
	/// </summary>
	private static void ShareUri(Android.Content.Context context, string mimeType, string subject, Android.Net.Uri uri)
	{
		ShareUris(context, mimeType, subject, new Android.Net.Uri[] { uri });
	}

	private static void ShareUris(Android.Content.Context context, string mimeType, string subject, Android.Net.Uri[] uris)
	{
		Android.Content.Intent shareIntent = new Android.Content.Intent(Android.Content.Intent.ActionSendMultiple);
		shareIntent.SetType(mimeType);
		shareIntent.PutParcelableArrayListExtra(Android.Content.Intent.ExtraStream, uris);
		shareIntent.PutExtra(Android.Content.Intent.ExtraSubject, subject);
		// SetFlags replaces all existing flags. The read grant lets the receiving app open the
		// content URIs.
		shareIntent.SetFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
		Android.Content.Intent chooserIntent = Android.Content.Intent.CreateChooser(shareIntent, "Share via...");
		context.StartActivity(chooserIntent);
	}

	/// <summary>
	/// For example, entries of kinds Log, Log and Perf give the distinct set {Log, Perf}, so Count
	/// is 2 and the result is zip. Entries that are all Log give text/plain. With no entries,
	/// Single throws InvalidOperationException.
	/// </summary>
	private static string GetMimeType(IEnumerable<ValueEntry> entries)
	{
		var kinds = entries.Select(entry => entry.Source).Distinct();

		if (kinds.Count() > 1)
		{
			return "application/zip";
		}

		FileKind kind = kinds.Single();
		return GetKindMimeType(kind);
	}

	private static string GetEntryMimeType(ValueEntry entry)
	{
		return GetKindMimeType(entry.Source);
	}

	/// <summary>
	/// RomDump and Delete2 fall through to the same binary type. Any other enum value throws.
	/// </summary>
	private static string GetKindMimeType(FileKind kind)
	{
		switch (kind)
		{
			case FileKind.Log:
				return "text/plain";
			case FileKind.Perf:
				return "text/plain";
			case FileKind.Dtcs:
				return "text/plain";
			case FileKind.RomDump:
			case FileKind.Delete2:
				return "application/octet-stream";
			default:
				throw new Exception("Could not find mime type");
		}
	}

	/// <summary>
	/// Uses the same distinct-kind test as GetMimeType, so it fails on empty input in the same way.
	/// </summary>
	private static string GetSubject(IEnumerable<ValueEntry> entries)
	{
		var kinds = entries.Select(x => x.Source).Distinct();

		if (kinds.Count() > 1)
		{
			return "Daush logs";
		}

		switch (kinds.Single())
		{
			case FileKind.Log:
				return "Evbefen app logs";
			case FileKind.Perf:
				return "Performance logs";
			case FileKind.Dtcs:
				return "DTC logs";
			case FileKind.RomDump:
				return "ROM dump logs";
			case FileKind.Delete2:
				return "Checksum report";
			default:
				throw new Exception("Could not find log subject");
		}
	}

	private static string GetEntrySubject(ValueEntry entry)
	{
		switch (entry.Source)
		{
			case FileKind.Log:
				return "Evbefen app log";
			case FileKind.Perf:
				return "Performance log";
			case FileKind.Dtcs:
				return "DTC log";
			case FileKind.RomDump:
				return "ROM dump log";
			case FileKind.Delete2:
				return "Checksum report";
			default:
				throw new Exception("Could not find log subject");
		}
	}

	private static global::Android.Net.Uri[] ToUris(Android.Content.Context context, IEnumerable<ValueEntry> entries)
	{
		return entries.Select(x => ToUri(context, x)).ToArray();
	}

	/// <summary>
	/// Copies the file at entry.Label into the cache directory under its display name. With
	/// overwrite set to true, an earlier file of the same name there is replaced.
	/// </summary>
	private static string CopyToOutput(ValueEntry entry)
	{
		global::System.String fileName = LogFiles.BuildDisplayName(entry);
		string destination = System.IO.Path.Combine(AppHost.AssetCacheDirectory, fileName);
		System.IO.File.Copy(entry.Label, destination, overwrite: true);

		return destination;
	}

	/// <summary>
	/// Perf entries are not copied. Their bytes come from LogFiles.ExportRomBytes and are written
	/// to a new file.
	/// </summary>
	private static string WritePerfReport(ValueEntry entry)
	{
		byte[] array = LogFiles.ExportRomBytes(entry);
		string fileName = LogFiles.BuildDisplayName(entry);
		string text = System.IO.Path.Combine(AppHost.AssetCacheDirectory, fileName);
		System.IO.File.WriteAllBytes(text, array);
		return text;
	}

	/// <summary>
	/// Dtcs entries are written as a text report built by LogFiles.
	/// </summary>
	private static string WriteDtcsReport(ValueEntry entry)
	{
		string text = LogFiles.BuildDtcsReport(entry);
		string fileName = LogFiles.BuildDisplayName(entry);
		string text2 = System.IO.Path.Combine(AppHost.AssetCacheDirectory, fileName);
		System.IO.File.WriteAllText(text2, text);
		return text2;
	}

	/// <summary>
	/// The file must exist before GetUriForFile is called, so each branch writes it first and
	/// returns its path. The provider authority is looked up from StringTable.
	/// </summary>
	private static Android.Net.Uri ToUri(Android.Content.Context context, ValueEntry entry)
	{
		String fileName;
		switch (entry.Source)
		{
			case FileKind.Log:
			case FileKind.RomDump:
			case FileKind.Delete2:
				fileName = CopyToOutput(entry);
				break;
			case FileKind.Perf:
				fileName = WritePerfReport(entry);
				break;
			case FileKind.Dtcs:
				fileName = WriteDtcsReport(entry);
				break;
			default:
				throw new Exception("File type not recognized");
		}

		return FileProvider.GetUriForFile(context, StringTable.GetString(67784), new Java.IO.File(fileName));
	}

	/// <summary>
	/// The dashboard is loaded only to get its name. The sanitized name with the "log.txt" suffix
	/// becomes the target file, which BlockWriter.createZipTuneFile then fills from logPath.
	/// </summary>
	private static Android.Net.Uri LogToUri(Android.Content.Context context, string logPath)
	{
		global::System.String suffix = "log.txt";
		DashboardFile dashboard = BlockWriter.LoadDashboard(logPath);
		string fileName = FileNames.SanitizeFileName(dashboard.Name) + suffix;
		string text = System.IO.Path.Combine(AppHost.AssetCacheDirectory, fileName);

		BlockWriter.createZipTuneFile(logPath, text);
		return FileProvider.GetUriForFile(context, "com.evbefen.fileprovider", new Java.IO.File(text));
	}

	/// <summary>
	/// Paths are converted in order. An exception on any one path aborts the whole share, but files
	/// already written stay in the cache.
	/// </summary>
	private static Android.Net.Uri[] LogsToUris(Android.Content.Context context, IEnumerable<string> logPaths)
	{
		return logPaths.Select(x => LogToUri(context, x)).ToArray();
	}
}

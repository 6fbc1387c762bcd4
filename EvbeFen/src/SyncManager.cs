/*
 * Mirrors a remote file set into a local resources directory. SynchronizeAsync creates the
 * directory if needed, reads the remote manifest through RecordClient and hashes every local file,
 * then deletes local files whose relative name is absent remotely and downloads files that are
 * missing or differ in size or SHA-256 hash, and finally prunes empty subdirectories. Remote
 * entries come from a version directory whose name gives a range holding the app version, or else
 * from the paths outside that prefix. Both sides become FileEntry records keyed by relative path,
 * compared by exact name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using File = System.IO.File;

class SyncManager
{
	private readonly string resourcesDirectory;
	private readonly string appVersion;

	private const string ResourcesFolder = "\\Resources";
	/// <summary>
	/// One client serves both the manifest fetch and every file download of a sync.
	/// </summary>
	private RecordClient recordClient;

	private string ResourcesDirectory { get { return resourcesDirectory; } }
	private string AppVersion { get { return appVersion; } }

	public SyncManager(string resourcesDirectory,string appVersion)
	{
		if (resourcesDirectory == null)
		{
			throw new ArgumentNullException(StringTable.GetString(43687));
		}
		this.resourcesDirectory = resourcesDirectory;
		if (appVersion == null)
		{
			throw new ArgumentNullException(StringTable.GetString(43312));
		}
		this.appVersion = appVersion;
		this.recordClient = new RecordClient();
	}

	public async Task<bool> SynchronizeAsync(CancellationToken cancellationToken)
	{
		if (!Directory.Exists(ResourcesDirectory))
		{
			Directory.CreateDirectory(ResourcesDirectory);
		}

		// Both lists are built before anything is deleted or written, so every comparison uses a
		// snapshot of the state before the sync.
		FileEntry[] remoteEntries = await GetRemoteEntriesAsync(cancellationToken)
			.ConfigureAwait(continueOnCapturedContext:false);
		FileEntry[] localEntries = await GetLocalEntriesAsync()
			.ConfigureAwait(continueOnCapturedContext:false);

		bool changed = DeleteObsoleteFiles(localEntries, remoteEntries);
		// The result is true if either step changed anything on disk.
		changed |= await DownloadChangedFilesAsync(localEntries, remoteEntries, cancellationToken)
			.ConfigureAwait(continueOnCapturedContext: false);

		// Runs last so directories emptied by the deletions above are removed too; the resources
		// root itself is kept.
		RemoveEmptyDirectories();
		return changed;
	}

	private async Task<FileEntry[]> GetRemoteEntriesAsync(CancellationToken cancellationToken)
	{
		const string manifestName = @"local_files.txt.lzma";
		var files = await recordClient.FetchRecordsWithTokenAsync(manifestName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

		var resourcesPrefix = StringTable.GetString(44513);
		// Each distinct path under the prefix is a candidate version directory for
		// SelectVersionDirectory.
		var directories = files.Where(file => file.FilePath.StartsWith(resourcesPrefix))
			.Select(file => file.FilePath)
			.Distinct();
		var versionDirectory = SelectVersionDirectory(directories);

		if (versionDirectory != null)
		{
			return files.Where(file => file.FilePath.StartsWith(versionDirectory, StringComparison.InvariantCulture))
				.Select(file => new FileEntry(GetRelativePath(file, versionDirectory),
					file.FileSize, file.Sha256Hash, file.Id)).ToArray();
		}

		// With no matching version directory, files outside the prefix are used instead;
		// GetRelativePath throws if any of these paths lacks its fixed base, which aborts the
		// whole sync.
		return files.Where(file => !file.FilePath.StartsWith(resourcesPrefix, StringComparison.InvariantCulture))
			.Select(file => new FileEntry(GetRelativePath(file, StringTable.GetString(44389)),
				file.FileSize, file.Sha256Hash, file.Id)).ToArray();
	}

	private string SelectVersionDirectory(IEnumerable<string> directories)
	{
		// The Version constructor throws if AppVersion cannot be parsed, so a bad version fails
		// before any directory is examined.
		var currentVersion = new Version(AppVersion);

		foreach (var directory in directories)
		{
			// With no forward slash, LastIndexOf gives -1 and the whole string is kept.
			var separatorIndex = directory.LastIndexOf('/');
			var directoryName = directory.Substring(separatorIndex + 1);

			if (!directoryName.StartsWith(@"local_resources.", StringComparison.InvariantCulture))
			{
				// early escape - not the file we are looking for
				continue;
			}

			// For "local_resources.1.2.to.1.5", fromText becomes "1.2" and toText "1.5"; an app
			// version of 1.3 falls inside and that directory is returned. The first match in
			// enumeration order wins.
			var toIndex = directoryName.IndexOf(@".to.", StringComparison.InvariantCulture);
			if (toIndex == -1)
			{
				// doesn't contain file upgrade hints
				continue;
			}

			var start = @"local_resources.".Length;
			var length = toIndex - start;
			string fromText = directoryName.Substring(start, length);
			if (!Version.TryParse(fromText, out var fromVersion))
			{
				continue;
			}

			toIndex += @".to.".Length;
			length = directoryName.Length - toIndex;
			string toText = directoryName.Substring(toIndex, length);

			if (!Version.TryParse(toText, out var toVersion))
			{
				continue;
			}

			// Both bounds are inclusive. Version treats missing components as lower, so 1.5.0
			// counts as greater than a bound written as 1.5.
			if (currentVersion < fromVersion || currentVersion > toVersion)
			{
				continue;
			}

			return directory;
		}

		return null;
	}

	private async Task<FileEntry[]> GetLocalEntriesAsync()
	{
		// Hashing runs on a thread-pool thread; no cancellation token reaches it.
		return await Task.Run(GetLocalEntries);
	}

	private bool DeleteObsoleteFiles(FileEntry[] localEntries, FileEntry[] remoteEntries)
	{
		var deleted = false;

		foreach (var localEntry in localEntries)
		{
			FileEntry remoteEntry;
			var name = localEntry.Name;

			remoteEntry = FindByName(remoteEntries, name);

			// A local file with no remote entry of the same relative name is deleted.
			if (remoteEntry == null)
			{
				var filePath = Path.Combine(ResourcesDirectory, name);
				File.Delete(filePath);
				deleted = true;
			}
		}

		return deleted;
	}

	private async Task<bool> DownloadChangedFilesAsync(FileEntry[] localEntries, FileEntry[] remoteEntries, CancellationToken cancellationToken)
	{
		var downloaded = false;

		foreach (var remoteEntry in remoteEntries)
		{
			FileEntry localEntry;
			var name = remoteEntry.Name;

			localEntry = FindByName(localEntries, name);

			// Hashes on both sides were lowercased in the FileEntry constructor, so hex case never
			// causes a download.
			if (localEntry == null ||
				localEntry.Size != remoteEntry.Size ||
				localEntry.Hash != remoteEntry.Hash)
			{
				var filePath = Path.Combine(ResourcesDirectory, name);
				// Entries whose combined path resolves outside the resources directory, such as a
				// name starting with "..", are skipped and not downloaded.
				if (!IsInsideResourcesDirectory(filePath))
				{
					continue;
				}

				var data = await recordClient.DownloadBytesWithTokenAsync(remoteEntry.Id, cancellationToken, null)
					.ConfigureAwait(continueOnCapturedContext: false);

				// Nested names like "sub\file.bin" need their parent directories created before
				// writing.
				var directoryPath = Path.GetDirectoryName(filePath);

				if (!Directory.Exists(directoryPath))
				{
					Directory.CreateDirectory(directoryPath);
				}

				File.WriteAllBytes(filePath, data);

				downloaded = true;
			}
		}

		return downloaded;
	}

	private bool IsInsideResourcesDirectory(string filePath)
	{
		// The trailing separator stops a sibling such as "C:\Res2\f" from matching a base of
		// "C:\Res".
		var basePath = Path.GetFullPath(ResourcesDirectory)
			.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		var fullPath = Path.GetFullPath(filePath);
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}

	private void RemoveEmptyDirectories()
	{
		var root = new DirectoryInfo(ResourcesDirectory);
		DeleteEmptyDirectories(root);
	}

	/// <summary>
	/// Children are handled first, so a directory whose subdirectories were all removed is itself
	/// empty and deleted in the same pass.
	/// </summary>
	private static void DeleteEmptyDirectories(DirectoryInfo directory, bool isRoot = true)
	{
		var subDirectories = directory.GetDirectories();
		for (var index = 0; index < subDirectories.Length; index++)
		{
			var subDirectory = subDirectories[index];
			DeleteEmptyDirectories(subDirectory, false);
		}

		if (isRoot)
		{
			return;
		}

		var files = directory.GetFiles();

		if (files.Length != 0)
		{
			return;
		}

		// Listed again because the recursion above may have removed subdirectories.
		var remainingDirectories = directory.GetDirectories();

		if (remainingDirectories.Length != 0)
		{
			return;
		}

		directory.Delete();
	}

	/// <summary>
	/// Returns the first entry with an exactly equal, case-sensitive name, or null when none
	/// matches.
	/// </summary>
	private static FileEntry FindByName(IEnumerable<FileEntry> entries, string name)
	{
		foreach (var entry in entries)
		{
			if (entry.Name == name)
			{
				return entry;
			}
		}

		return null;
	}

	/// <summary>
	/// Each byte becomes two lowercase hex digits, so a SHA-256 hash gives 64 characters. The
	/// caller's hasher is reused for each file.
	/// </summary>
	private static string ComputeHash(HashAlgorithm hashAlgorithm, FileInfo file)
	{
		using(Stream stream = file.OpenRead())
		{
			var hash = hashAlgorithm.ComputeHash(stream);

			var builder = new StringBuilder();

			for (var index=0;index<hash.Length;index++)
			{
				var value = hash[index];

				builder.Append($"{value:x2}");
			}

			return builder.ToString();
		}
	}

	private static string GetRelativePath(EcuConnectFile file, string directory)
	{
		// ensure it starts with proper string, otherwise escape
		if (!directory.StartsWith(@"DrareTo.Android/Resources/resources/", StringComparison.InvariantCulture))
		{
			throw new ArgumentException(@"RidDeleFiles defines element not from DrareTo.Mobile or sub-directories.", nameof(directory));
		}

		if (!file.FilePath.StartsWith(@"DrareTo.Android/Resources/resources/", StringComparison.InvariantCulture))
		{
			throw new ArgumentException(@"File from CompoundFileZip does not start with proper directory", nameof(file));
		}

		// With directory "DrareTo.Android/Resources/resources/x" and a FilePath ending in
		// "/x/sub", remainder is "/sub"; its leading slash is dropped, giving "sub\file.bin". When
		// the file sits directly in the directory the remainder is empty and only FileName is
		// used.
		var remainder = file.FilePath.Replace(directory, "");

		string relativePath;

		if (remainder != "")
		{
			relativePath = remainder.Substring(1) + @"\" + file.FileName;
		}
		else
		{
			relativePath = file.FileName;
		}

		// Backslashes become the platform separator so remote names match local names on
		// non-Windows systems.
		if (Path.DirectorySeparatorChar != '\\')
		{
			relativePath = relativePath.Replace('\\', Path.DirectorySeparatorChar);
		}

		return relativePath;
	}

	private string GetLocalRelativePath(FileInfo file)
	{
		if (!file.FullName.StartsWith(ResourcesDirectory, StringComparison.InvariantCulture))
		{
			throw new ArgumentException("File from resources directory does not start with resource directory path.", nameof(file));
		}

		// "C:\Res\a\b.txt" with ResourcesDirectory "C:\Res" leaves "\a\b.txt", and dropping the
		// first character gives "a\b.txt".
		var remainder = file.FullName.Replace(ResourcesDirectory, "");
		var relativePath = remainder.Substring(1);
		return relativePath;
	}

	private FileEntry[] GetLocalEntries()
	{
		using (var hasher = new SHA256Managed())
		{
			var root = new DirectoryInfo(ResourcesDirectory);

			var files = root.GetFiles("*.*", SearchOption.AllDirectories);

			// ToArray runs every hash while the hasher is still inside its using block; deferred
			// evaluation would use it after disposal.
			return files.Select(file => new FileEntry(
				GetLocalRelativePath(file),
				(int)file.Length,
				ComputeHash(hasher, file)
			)).ToArray();
		}
	}

	/// <summary>
	/// Local entries keep Id 0; remote entries carry the record id that DownloadChangedFilesAsync
	/// passes to the download call.
	/// </summary>
	private class FileEntry
	{
		private readonly string name;
		private readonly int size;
		private readonly string hash;
		private uint id;

		public string Name { get { return name; } }
		public int Size { get { return size; } }
		public string Hash { get { return hash; } }
		public uint Id { get { return id; } set { id = value; } }

		public FileEntry(string name, int size, string hash, uint id = 0)
		{
			if (name == null)
			{
				throw new ArgumentNullException(StringTable.GetString(44729));
			}
			if (hash == null)
			{
				throw new ArgumentNullException(StringTable.GetString(44750));
			}
			this.name = name;
			this.size = size;
			this.Id = id;
			this.hash = hash.ToLower();
		}

		public override string ToString()
		{
			return string.Format(StringTable.GetString(44335), this.Name, this.Size);
		}
	}
}

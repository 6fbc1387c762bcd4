/*
 * Brings a local folder in line with a server-side file list for one version. SyncAsync fetches
 * remote entries (EnumerateRemoteFilesAsync, GetCommonFolder, ExtractFileName) and hashes every
 * local file (EnumerateLocalFiles, ComputeHash), both as ManifestEntry arrays keyed by relative
 * path. It then deletes local files missing remotely, downloads new or differing ones, and prunes
 * empty subfolders. That order matters: downloads are decided from the local snapshot taken before
 * deletion, and pruning runs last so folders emptied by deletion are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.WebApi.EcuConnectFilesDownloader;
using DrareTo.Utils;

class ContentSynchronizer
{
    private readonly string _localFolder;
    private readonly string _version;
    private const string ResourceFolder = "\\Resources";
    private RemoteFileDownloader _downloader;
    private string LocalFolder => _localFolder;
    private string Version => _version;

    /// <summary>
    /// Both arguments are required; each instance creates its own downloader, which is used for
    /// both the file list and the file contents.
    /// </summary>
    public ContentSynchronizer(string localFolder, string version)
    {
        _localFolder = localFolder ?? throw new ArgumentNullException(nameof(localFolder));
        _version = version ?? throw new ArgumentNullException(nameof(version));
        _downloader = new RemoteFileDownloader();
    }

    public async Task<bool> SyncAsync(CancellationToken ct)
    {
        // Synchronization:
        // 1. Enumerate required files by connecting to server and parsing the version.xml file there.
        // 2. Enumerate the locally available files and compute their hashes.
        // 3. Delete the local files that are no longer used.
        // 4. Compare the sets, and for the new/different files (size or SHA), download them.
        // 5. Remove folders that became empty.
        if (!Directory.Exists(LocalFolder))
        {
            Directory.CreateDirectory(LocalFolder);
        }

        var remoteFiles = await EnumerateRemoteFilesAsync(ct).ConfigureAwait(false);

        var localFiles = await EnumerateLocalFilesAsync().ConfigureAwait(false);

        // Deletion and download results are OR-ed, so the method returns true if any file was
        // removed or written.
        bool changes = DeleteExtraFiles(localFiles, remoteFiles);

        var downloadChanges = await DownloadMissingFiles(localFiles, remoteFiles, ct).ConfigureAwait(false);
        changes |= downloadChanges;

        DeleteOldUpdateFolders();

        return changes;
    }

    /// <summary>
    /// Turns an absolute local path into one relative to LocalFolder, e.g. "C:\Data\a\b.bin" with
    /// LocalFolder "C:\Data" becomes "\a\b.bin", and Substring(1) drops the leading separator to
    /// give "a\b.bin".
    /// </summary>
    private string ExtractPath(FileInfo file)
    {

        if (!file.FullName.StartsWith(LocalFolder, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(Strings.ExtractPath_ArgumentException, nameof(file));
        }

        return file.FullName.Replace(LocalFolder, "").Substring(1);
    }

    /// <summary>
    /// A remote file is fetched when it has no local entry with the same relative path, or when its
    /// size or hash differs. Both hashes were lowercased by ManifestEntry, so hex case does not
    /// matter. Existing files are overwritten.
    /// </summary>
    private async Task<bool> DownloadMissingFiles(ManifestEntry[] localFiles, ManifestEntry[] remoteFiles,
        CancellationToken ct)
    {
        var changes = false;

        foreach (var file in remoteFiles)
        {
            var relativePath = file.RelativePath;
            var localFile = FindEntry(localFiles, relativePath);

            bool needsDownload = localFile == null || localFile.Size != file.Size || localFile.Hash != file.Hash;
            if (!needsDownload)
            {
                continue;
            }

            var targetPath = ResolveLocalPath(relativePath);
            // Paths that resolve outside the local folder give null and are skipped without
            // downloading.
            if (targetPath == null)
            {
                continue;
            }

            var content = await _downloader.DownloadFileAsync(file.Id, ct, null).ConfigureAwait(false);

            var directory = Path.GetDirectoryName(targetPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllBytes(targetPath, content);
            changes = true;
        }

        return changes;
    }

    /// <summary>
    /// The trailing separator keeps a sibling such as "C:\Data2" from matching base "C:\Data".
    /// GetFullPath collapses "..", so "..\x" resolves above the base, fails the prefix check and
    /// yields null.
    /// </summary>
    private string ResolveLocalPath(string relativePath)
    {
        var basePath = Path.GetFullPath(LocalFolder);
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        {
            basePath += Path.DirectorySeparatorChar;
        }

        var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
        return fullPath.StartsWith(basePath, StringComparison.Ordinal) ? fullPath : null;
    }

    /// <summary>
    /// Each local entry whose relative path has no exact (case-sensitive) match in the remote list
    /// is deleted from disk.
    /// </summary>
    private bool DeleteExtraFiles(ManifestEntry[] localFiles, ManifestEntry[] remoteFiles)
    {
        var changes = false;

        foreach (var file in localFiles)
        {
            var relativePath = file.RelativePath;
            if (FindEntry(remoteFiles, relativePath) == null)
            {
                File.Delete(Path.Combine(LocalFolder, relativePath));
                changes = true;
            }
        }

        return changes;
    }

    private void DeleteOldUpdateFolders()
    {
        DeleteEmptyFolders(new DirectoryInfo(LocalFolder), true);
    }

    /// <summary>
    /// Walks depth-first so children are handled before their parent; a parent emptied by child
    /// deletions is then seen as empty and removed too. Only the top-level call keeps its
    /// directory, so LocalFolder itself is never deleted.
    /// </summary>
    private static void DeleteEmptyFolders(DirectoryInfo directory, bool keepDirectory = true)
    {
        var subDirectories = directory.GetDirectories();
        foreach (var subDirectory in subDirectories)
        {
            DeleteEmptyFolders(subDirectory, false);
        }

        if (keepDirectory)
        {
            return;
        }

        // Only delete the directory if nothing is left inside it
        if (directory.GetFiles().Length != 0)
        {
            return;
        }

        if (directory.GetDirectories().Length != 0)
        {
            return;
        }

        directory.Delete();
    }

    /// <summary>
    /// Linear scan using ordinal, case-sensitive string equality; returns the first match or null.
    /// </summary>
    private static ManifestEntry FindEntry(IEnumerable<ManifestEntry> entries, string relativePath)
    {
        foreach (var entry in entries)
        {
            if (entry.RelativePath == relativePath)
            {
                return entry;
            }
        }

        return null;
    }

    private async Task<ManifestEntry[]> EnumerateLocalFilesAsync()
    {
        return await Task.Run(EnumerateLocalFiles);
    }

    /// <summary>
    /// Every file under LocalFolder, at any depth, gets an entry with its relative path, length,
    /// SHA-256 hex and id 0, since local entries are never downloaded by id. One hash object is
    /// reused across the sequential Select.
    /// </summary>
    private ManifestEntry[] EnumerateLocalFiles()
    {
        var directory = new DirectoryInfo(LocalFolder);
        var files = directory.GetFiles("*", SearchOption.AllDirectories);

        var hashAlg = new SHA256Managed();
        return files.Select(fi => new ManifestEntry(ExtractPath(fi), (int)fi.Length, ComputeHash(hashAlg, fi), 0u)).ToArray();
    }

    /// <summary>
    /// Produces two uppercase hex digits per byte, so a SHA-256 hash becomes a 64-character string.
    /// </summary>
    private static string ComputeHash(HashAlgorithm hashAlgorithm, System.IO.FileInfo file)
    {
        using (var stream = file.OpenRead())
        {
            var hash = hashAlgorithm.ComputeHash(stream);
            var sb = new System.Text.StringBuilder();
            foreach (var b in hash)
            {
                sb.Append($"{b:X2}");
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Both the prefix and the file's path must begin with ResourceFolder, otherwise
    /// ArgumentException. Example: prefix "\Resources", FilePath "\Resources\fonts", FileName
    /// "a.ttf": removing the prefix leaves "\fonts", the leading separator is dropped and the
    /// resource separator string plus "a.ttf" is appended. If the path equals the prefix, only the
    /// file name is returned.
    /// </summary>
    private static string ExtractFileName(EcuConnectFileInfo fileInfo, string prefixToSearchBeforeExtracting)
    {
        bool startsWithResourceFolder = prefixToSearchBeforeExtracting.StartsWith(ResourceFolder, StringComparison.OrdinalIgnoreCase);
        if (!startsWithResourceFolder)
        {
            throw new ArgumentException(Strings.ExtractFileName_PrefixToSearchBeforeExtractingArgument, nameof(prefixToSearchBeforeExtracting));
        }

        string fullName = fileInfo.FilePath;
        if (!fullName.StartsWith(ResourceFolder, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(Strings.ExtractFileName_fullNameArgument, nameof(fullName));
        }

        var pathWithoutFileName = fullName.Replace(prefixToSearchBeforeExtracting, "");
        string filePath;
        if (pathWithoutFileName != "")
        {
            // Strip separator if we found correct path
            filePath = pathWithoutFileName.Substring(1) + Strings.UpdateManager_ResourceFolder_Path_separator + fileInfo.FileName;
        }
        else
        {
            filePath = fileInfo.FileName;
        }

        // On platforms whose separator is not a backslash, all backslashes are swapped so the path
        // works with Path.Combine there.
        if (Path.DirectorySeparatorChar != '\\')
        {
            filePath = filePath.Replace('\\', Path.DirectorySeparatorChar); // Replace backslash with preferred separator
        }

        return filePath;
    }

    /// <summary>
    /// Enumerates the metadata for all the files that should be present on the device
    /// </summary>
    private async Task<ManifestEntry[]> EnumerateRemoteFilesAsync(CancellationToken ct)
    {
        var versionFilesInfo = await _downloader
            .GetFileInfosAsync("version.xml", ct).ConfigureAwait(false);

        // Remote folders for versioned content start with the version repeated twice, e.g. version
        // "2.1" gives "2.1\2.1".
        var version = $"{_version}\\{_version}";
        var commonFilesInfo = versionFilesInfo.Where(f => f.FilePath.StartsWith(version))
            .Select(f => f.FilePath)
            .Distinct();
        var commonFolder = GetCommonFolder(commonFilesInfo);
        // When a versioned folder's range covers the current version, only files under that folder
        // are used, with paths relative to it. Otherwise every file outside the versioned tree is
        // used, relative to ResourceFolder.
        if (commonFolder != null)
        {
            var sameVersionFiles = versionFilesInfo.Where(f => f.FilePath.StartsWith(commonFolder, StringComparison.OrdinalIgnoreCase))
                .Select(f => new ManifestEntry(ExtractFileName(f, commonFolder), f.FileSize, f.Sha256Hash, f.Id))
                .ToArray();
            return sameVersionFiles;
        }
        else
        {
            var sameVersionFiles = versionFilesInfo.Where(f => !f.FilePath.StartsWith(version, StringComparison.OrdinalIgnoreCase))
                .Select(f => new ManifestEntry(ExtractFileName(f, ResourceFolder), f.FileSize, f.Sha256Hash, f.Id))
                .ToArray();
            return sameVersionFiles;
        }
    }

    /// <summary>
    /// Returns the first path whose last segment encodes a version range containing the current
    /// version. The segment must start with resource string 32026 and contain resource string
    /// 32017. The text between them is the minimum and the text after the latter is the maximum,
    /// both inclusive. With current version 1.5, a range of 1.0 to 2.0 matches, while 1.6 to 2.0 is
    /// skipped. Segments that fail to parse are ignored; null is returned if nothing matches.
    /// </summary>
    private string GetCommonFolder(IEnumerable<string> folders)
    {
        // Throws if the configured version string cannot be parsed as a System.Version such as
        // "1.2".
        var currentVersion = new System.Version(Version);
        using var folderEnumerator = folders.GetEnumerator();
        while (folderEnumerator.MoveNext())
        {
            var folder = folderEnumerator.Current;
            var lastIndex = folder.LastIndexOf('\\');
            var folderName = folder.Substring(lastIndex + 1);
            if (!folderName.StartsWith(ResourceText.GetString(32026), StringComparison.OrdinalIgnoreCase)) continue;
            var separatorIndex = folderName.IndexOf(ResourceText.GetString(32017), StringComparison.OrdinalIgnoreCase);
            if (separatorIndex == -1) continue;
            var prefixLength = ResourceText.GetString(32026).Length;
            var minLength = separatorIndex - prefixLength;
            var startIndex = separatorIndex + ResourceText.GetString(32017).Length;
            var maxLength = folderName.Length - startIndex;
            var minFolderValue = folderName.Substring(prefixLength, minLength);
            var maxFolderValue = folderName.Substring(startIndex, maxLength);
            if (!System.Version.TryParse(minFolderValue, out var minVersion)) continue;
            if (!System.Version.TryParse(maxFolderValue, out var maxVersion)) continue;
            if (currentVersion < minVersion) continue;
            if (currentVersion > maxVersion) continue;
            return folder;
        }

        return null;
    }

    /// <summary>
    /// One file description shared by the local and remote lists; RelativePath is the matching key,
    /// while Size and Hash decide whether the file differs.
    /// </summary>
    private class ManifestEntry
    {
        private readonly string _relativePath;
        private readonly int _size;
        private readonly string _hash;
        private uint _id;

        public string RelativePath => _relativePath;

        public int Size => _size;

        public string Hash => _hash;

        public uint Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// The hash is lowercased so uppercase local hex and remote hashes compare equal; null path
        /// or hash throws.
        /// </summary>
        public ManifestEntry(string relativePath, int size, string hash, uint id = 0u)
        {
            if (relativePath == null)
            {
                throw new ArgumentNullException(ResourceText.GetString(25228));
            }

            if (hash == null)
            {
                throw new ArgumentNullException(ResourceText.GetString(25219));
            }

            _relativePath = relativePath;
            _hash = hash.ToLower();
            Id = id;
            _size = size;
        }

        /// <summary>
        /// Formats path and size through resource string 25212.
        /// </summary>
        public override string ToString()
        {
            return string.Format(ResourceText.GetString(25212), RelativePath, Size);
        }
    }
}

/*
 * Keeps a local folder of flash files matched to the server's list, using each file's content hash
 * as the key on both sides. SynchronizeAsync fetches the remote list first, then hashes every
 * local file on a worker thread. It deletes local files whose hash the server no longer lists,
 * then downloads any listed hash that is missing locally. It returns true if either step changed
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.WebApi.EvbeFenCloud;

internal class FlashSyncer {
    private const string IniExtension = ".flash";
    private readonly string pathFlashLibrary;
    private readonly CloudApiClient viaWebApiClient;
    /// <summary>
    /// When null, downloaded files are named by hash alone; otherwise the creation date, formatted
    /// with this pattern, is put in front.
    /// </summary>
    private string outDateFormat;

    private string PathFlashLibrary => pathFlashLibrary;
    private CloudApiClient ViaWebApiClient => viaWebApiClient;

    public string DateFormat {
        get => outDateFormat;
        set => outDateFormat = value; }

    public FlashSyncer(string pathFlashLibrary, string bearerToken) {
        if (pathFlashLibrary == null) throw new ArgumentNullException(nameof(pathFlashLibrary));
        this.pathFlashLibrary = pathFlashLibrary;
        viaWebApiClient = new CloudApiClient {
            AuthToken = bearerToken ?? throw new ArgumentNullException(nameof(bearerToken))
        };
    }

    /// <summary>
    /// Both dictionaries are built before anything changes, so files downloaded here are never
    /// considered for deletion in the same run.
    /// </summary>
    public async Task<bool> SynchronizeAsync(CancellationToken cancellationToken = default, IProgress<NamedValue> progress = null) {
        if (!Directory.Exists(PathFlashLibrary)) {
            Directory.CreateDirectory(PathFlashLibrary);
        }
        var remoteFlashFiles = await GetRemoteFlashFiles(cancellationToken);
        var localFlashFiles = await GetLocalFlashFiles();

        var isUpdateStatusNewElement = false;
        // Uses non-short-circuiting |= so that the download step still runs after deletions have
        // already set the flag.
        isUpdateStatusNewElement |= DeleteUnusedFlashFiles(localFlashFiles, remoteFlashFiles);
        isUpdateStatusNewElement |= await DownloadFlashFiles(localFlashFiles, remoteFlashFiles, cancellationToken, progress).ConfigureAwait(false);

        return isUpdateStatusNewElement;
    }
    /// <summary>
    /// If two remote entries share a hash, the later one overwrites the earlier, so that content is
    /// downloaded only once.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, FlashFile>> GetRemoteFlashFiles(CancellationToken cancellationToken) {
        var remoteFlashFiles = new Dictionary<string, FlashFile>();
        foreach (var flashFile in await ViaWebApiClient.GetFlashFiles(cancellationToken).ConfigureAwait(false)) {
            remoteFlashFiles[flashFile.Hash] = flashFile;
        }
        return remoteFlashFiles;
    }
    /// <summary>
    /// Runs the hashing on the thread pool because it reads every file in full; the cancellation
    /// token is not passed in, so this step can't be cancelled.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, LocalFileEntry>> GetLocalFlashFiles() {
        return await Task.Run(new Func<Dictionary<string, LocalFileEntry>>(GetLocalFlashFilesSync));
    }
    private bool DeleteUnusedFlashFiles(IReadOnlyDictionary<string, LocalFileEntry> localFlashFiles, IReadOnlyDictionary<string, FlashFile> remoteFlashFiles) {
        var isUpdateStatusNewElement = false;
        foreach (var localFlashFile in localFlashFiles) {
            // Keys are compared with the dictionary's default case-sensitive string comparison.
            if (!remoteFlashFiles.ContainsKey(localFlashFile.Key)) {// wenn Datei nicht auf Server enthalten
                File.Delete(localFlashFile.Value.FilePath);
                isUpdateStatusNewElement = true;
            }
        }
        return isUpdateStatusNewElement;
    }
    private async Task<bool> DownloadFlashFiles(IReadOnlyDictionary<string, LocalFileEntry> localFlashFiles, IReadOnlyDictionary<string, FlashFile> remoteFlashFiles, CancellationToken cancellationToken, IProgress<NamedValue> progress) {
        // A remote file counts as missing only when no local file has the same content hash,
        // whatever its local name.
        var missingFlashFiles = remoteFlashFiles.Where(kvp => !localFlashFiles.ContainsKey(kvp.Key)).Select(kvp => kvp.Value).ToArray();
        var progressCount = 0;
        var progressMax = missingFlashFiles.Length;
        foreach (var remoteFlashFile in missingFlashFiles) {
            // With 4 missing files, this reports the labels 1 through 4 of 4 with percentages 0,
            // 25, 50 and 75. The loop never runs when progressMax is 0, so the division can't be
            // by zero.
            progress?.Report(new NamedValue(string.Format(ResourceText.GetString(25583), 1 + progressCount, progressMax), 100 * progressCount / progressMax));

            string    flashFileName;

            if (DateFormat != null) flashFileName = remoteFlashFile.Created.ToString(DateFormat) + ResourceText.GetString(25548) + remoteFlashFile.Hash + IniExtension;
            else flashFileName = remoteFlashFile.Hash + IniExtension;

            var localFileName = Path.Combine(PathFlashLibrary, flashFileName);
            // Every download reuses one fixed temporary path. The move below empties that path
            // before the next download starts.
            var tempIniFileName = Path.Combine(Dispatcher.CacheDirectory, ResourceText.GetString(25543));
            await ViaWebApiClient.DownloadFlashFile(remoteFlashFile.Id, remoteFlashFile.Hash, tempIniFileName, cancellationToken);

            // File.Move throws if the target already exists, which ends the sync at that file.
            File.Move(tempIniFileName, localFileName);
            progressCount += 1;
        }
        // True whenever at least one file was downloaded.
        return progressMax != 0;
    }

    private class LocalFileEntry {
        private readonly string filePath;
        private readonly string hash;
        public string FilePath => filePath;
        public string Hash => hash;
        public LocalFileEntry(string hash, string filePath) {
            if (hash == null)
                throw new ArgumentNullException(ResourceText.GetString(25097));
            if (filePath == null)
                throw new ArgumentNullException(ResourceText.GetString(25090));
            // Lower-cases the stored hash; the dictionary key in GetLocalFlashFilesSync is the raw
            // string.
            this.hash = hash.ToLower();
            this.filePath = filePath;
        }
        public override string ToString() => ResourceText.GetString(25593) + Hash + ResourceText.GetString(25581);
    }

    /// <summary>
    /// Hashes the whole stream, then formats each byte with the resource pattern and joins the
    /// parts into the key string.
    /// </summary>
    private static string CalculateHashViaStream(HashAlgorithm hashAlgorithm, FileInfo fileInfo) {
        using (var inputStream = fileInfo.OpenRead()) {
            var bytes = hashAlgorithm.ComputeHash(inputStream);
            var stringBuilder = new StringBuilder();
            for (var i = 0; i < bytes.Length; i++) {
                var @byte = bytes[i];
                stringBuilder.Append(string.Format(ResourceText.GetString(25112), @byte));
            }
            var hash = stringBuilder.ToString();
            return hash;
        }
    }
    private Dictionary<string, LocalFileEntry> GetLocalFlashFilesSync() {
        var localFlashFiles = new Dictionary<string, LocalFileEntry>();
        // Searches subfolders as well, so nested files are hashed, and may be deleted, too.
        var iniFiles = new DirectoryInfo(PathFlashLibrary).GetFiles(ResourceText.GetString(25105), SearchOption.AllDirectories);
        // A single SHA256 instance is reused for every file, one at a time.
        var sha256 = new SHA256Managed();
        foreach (var iniFile in iniFiles) {
            var hash = CalculateHashViaStream(sha256, iniFile);
            // Files with identical content share a key, so only the last one enumerated is
            // recorded.
            localFlashFiles[hash] = new LocalFileEntry(hash, iniFile.FullName);
        }
        return localFlashFiles;
    }
}

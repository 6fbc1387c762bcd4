using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Keeps a folder of the account's files (ROMs, log profiles, logs) in step with the cloud: files
/// whose content the server no longer holds are deleted, the server's files missing here are
/// downloaded. The twin of generation B's FlashSyncer, over generation A's cloud client
/// (ApiClient3's file records) and with the file extension given, not fixed; files are named by the
/// hash of their content (after their creation date when a date format is set).
/// </summary>
internal class FileSyncer
{
    readonly string folder;
    readonly string extension;
    readonly ApiClient3 client;

    public string DateFormat { get; set; }

    public FileSyncer(string folder, string extension, string accessToken)
    {
        this.folder = folder ?? throw new ArgumentNullException(nameof(folder));
        this.extension = extension ?? throw new ArgumentNullException(nameof(extension));
        client = new ApiClient3 { Token = accessToken ?? throw new ArgumentNullException(nameof(accessToken)) };
    }

    /// <summary>
    /// True when a file was deleted or downloaded.
    /// </summary>
    public async Task<bool> SynchronizeAsync(CancellationToken cancellationToken = default, IProgress<NameIndexPair> progress = null)
    {
        Directory.CreateDirectory(folder);
        var remote = new Dictionary<string, EcuFileRecord>();
        foreach (EcuFileRecord record in await client.FetchItemsAsync(cancellationToken).ConfigureAwait(false))
            remote[record.Hash.ToLowerInvariant()] = record;
        Dictionary<string, string> local = await Task.Run(ReadLocalFiles);

        bool changed = false;
        foreach (KeyValuePair<string, string> file in local)
        {
            if (!remote.ContainsKey(file.Key))
            {
                File.Delete(file.Value);
                changed = true;
            }
        }

        EcuFileRecord[] missing = remote.Where(r => !local.ContainsKey(r.Key)).Select(r => r.Value).ToArray();
        for (int i = 0; i < missing.Length; i++)
        {
            EcuFileRecord record = missing[i];
            progress?.Report(new NameIndexPair(record.Filename, 100 * i / missing.Length));
            byte[] data = await client.DownloadBytesAsync(record.Id.ToString(), record.Hash, cancellationToken).ConfigureAwait(false);
            string name = (DateFormat != null ? record.Created.ToString(DateFormat) + "_" : "") + record.Hash.ToLowerInvariant() + extension;
            // Written beside the target and moved once complete, so a failed download leaves no partial file.
            string temporary = Path.Combine(folder, name + ".part");
            File.WriteAllBytes(temporary, data);
            File.Move(temporary, Path.Combine(folder, name), true);
            changed = true;
        }
        return changed;
    }

    Dictionary<string, string> ReadLocalFiles()
    {
        var files = new Dictionary<string, string>();
        using (SHA256 sha256 = SHA256.Create())
        {
            foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*" + extension))
            {
                using (FileStream stream = file.OpenRead())
                    files[Convert.ToHexString(sha256.ComputeHash(stream)).ToLowerInvariant()] = file.FullName;
            }
        }
        return files;
    }
}

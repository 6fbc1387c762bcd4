/*
 * Wraps three token-taking fetch and download calls with CancellationToken.None, so these calls
 * cannot be cancelled.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

internal partial class RecordClient : DownloaderBase
{

    /// <summary>
    /// Rebuilt on every read from two string-table entries around the inherited DefaultAccept
    /// value.
    /// </summary>
    protected override string BaseUrl => StringTable.GetString(16687) + DownloaderBase.DefaultAccept + StringTable.GetString(16730);

    public async Task<EcuConnectFile[]> FetchRecordsAsync(string path)
    {
        EcuConnectFile[] files = await this.FetchRecordsWithTokenAsync(path, CancellationToken.None);
        return files;
    }

    public async Task<EcuConnectFile> FetchRecordAsync(uint id)
    {
        EcuConnectFile file = await this.FetchRecordWithTokenAsync(id, CancellationToken.None);
        return file;
    }

    /// <summary>
    /// The progress handler is optional and is passed through unchanged, even when null.
    /// </summary>
    public async Task<byte[]> DownloadBytesAsync(uint id, DownloadProgressChangedEventHandler progress = null)
    {
        byte[] data = await this.DownloadBytesWithTokenAsync(id, CancellationToken.None, progress);
        return data;
    }
}

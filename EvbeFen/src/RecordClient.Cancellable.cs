using EvbeFen.WebApi.EcuConnectFilesDownloader;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The rest of RecordClient: the service's file list, one file's record and its content, read as
/// the other generation's RemoteFileDownloader reads them.
/// </summary>
internal partial class RecordClient
{
    public async Task<EcuConnectFile[]> FetchRecordsWithTokenAsync(string path, CancellationToken token)
    {
        EcuConnectFilesList list = await DownloadAndDeserializeAsync<EcuConnectFilesList>("files?path=" + path, token);
        return list.Items;
    }

    public async Task<EcuConnectFile> FetchRecordWithTokenAsync(uint id, CancellationToken token)
    {
        return await DownloadAndDeserializeAsync<EcuConnectFile>("files/" + id, token);
    }

    public async Task<byte[]> DownloadBytesWithTokenAsync(uint id, CancellationToken token, DownloadProgressChangedEventHandler progress = null)
    {
        return await DownloadBytesAsync("files/" + id + "/content", token, progress);
    }
}

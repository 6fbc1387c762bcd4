/*
 * Fetches file listings, single-file metadata and raw file bytes from a remote web service by
 * building relative request paths and passing them to the base class's XML and data download
 * helpers. Each operation has an overload without a token that forwards CancellationToken.None.
 */
using EvbeFen.WebApi.EcuConnectFilesDownloader;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

internal class RemoteFileDownloader : WebFileClientBase
{
    public async Task<EcuConnectFileInfo[]> GetFileInfosAsync(string fileName)
    {
        return await GetFileInfosAsync(fileName, CancellationToken.None);
    }

    public async Task<EcuConnectFileInfo[]> GetFileInfosAsync(string fileName, CancellationToken token)
    {
        // The listing is read as an EcuConnectFilesList and only its Items array is returned; for
        // example, path "a" requests "files?path=a".
        EcuConnectFilesList filesList = await DownloadXmlAsync<EcuConnectFilesList>("files?path=" + fileName, token).ConfigureAwait(false);
        return filesList.Items;
    }

    public async Task<EcuConnectFileInfo> GetFileInfoAsync(uint id)
    {
        return await GetFileInfoAsync(id, CancellationToken.None);
    }

    public async Task<EcuConnectFileInfo> GetFileInfoAsync(uint id, CancellationToken token)
    {
        return await DownloadXmlAsync<EcuConnectFileInfo>("files/" + id, token).ConfigureAwait(false);
    }

    public async Task<byte[]> DownloadFileAsync(uint id, DownloadProgressChangedEventHandler progressHandler = null)
    {
        return await DownloadFileAsync(id, CancellationToken.None, progressHandler);
    }

    public async Task<byte[]> DownloadFileAsync(uint id, CancellationToken token, DownloadProgressChangedEventHandler progressHandler = null)
    {
        // File content sits under the file's id plus "/content", so id 7 requests
        // "files/7/content".
        return await DownloadDataAsync("files/" + id + "/content", token, progressHandler).ConfigureAwait(false);
    }

    protected override string BaseAddress
    {
        get
        {
            // The address is read from ResourceText by index, and the base class uses it through
            // this override.
            return ResourceText.GetString(23911);
        }
    }
}

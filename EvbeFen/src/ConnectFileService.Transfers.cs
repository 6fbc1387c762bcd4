/*
 * Moves file data in both directions. Downloads go through signalGate, lookups through loadGate,
 * and flash and file uploads through currentHandle. Failures are mostly rethrown as exceptions
 * carrying ResourceText messages. Saving picks one of two routines by the current connectionMode.
 */
using System;
using System.Net;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.WebApi.EcuConnectFilesDownloader;

internal partial class ConnectFileService
{
    public async Task<byte[]> DownloadBytesAsync(string url, string fileName, CancellationToken token, DownloadProgressChangedEventHandler progressChanged = null)
    {
        try
        {
            return await signalGate.DownloadFileAsync(url, fileName, token, progressChanged);
        }
        catch (WebException)
        {
            // The WebException is swapped for a localized message and is not kept as the inner
            // exception.
            throw new Exception(ResourceText.GetString(31755));
        }
    }

    public async Task<EcuConnectFileInfo> FindFileInfoAsync(string fileName, CancellationToken token)
    {
        // This is a case-insensitive prefix match, so "abc" matches both "abc.bin" and "abcd.bin",
        // which then raises the ambiguity error.
        var files = (await loadGate.GetFileInfosAsync(ResourceText.GetString(32251), token)).Where(col => col.FileName.StartsWith(fileName, StringComparison.InvariantCultureIgnoreCase)).ToArray();
        if (files.Length == 0)
            throw new Exception(ResourceText.GetString(32238));
        if (files.Length > 1)
            throw new Exception(ResourceText.GetString(32184));

        var file = files[0];

        return file;
    }

    public async Task UploadFlashDataAsync(byte[] data, Action<int> progressChanged = null)
    {
        try
        {
            await Task.Run(wtqcdsrkufis);
            // If the send throws, wtqcdsrkufit is skipped.
            await currentHandle.SendDataAsync(data, progressChanged);
            await Task.Run(wtqcdsrkufit);
        }
        catch (UnauthorizedAccessException)
        {
            // UnauthorizedAccessException passes through unwrapped, and every other exception is
            // wrapped with a localized message.
            throw;
        }
        catch (Exception ex)
        {
            throw new Exception(ResourceText.GetString(32149), ex);
        }
    }

    public async Task SaveFileAsync(string path, byte[] data, Action<int> progressChanged = null)
    {
        try
        {
            // Idle mode uses wtqcdsrkufij, and any other mode uses wtqcdsrkufik.
            if (connectionMode == ConnectionMode.Idle)
                await wtqcdsrkufij(path, data, progressChanged);
            else
                await wtqcdsrkufik(path, data, progressChanged);
        }
        catch (Exception ex)
        {
            throw new Exception(ResourceText.GetString(32135), ex);
        }
    }

    public async Task SendFileAsync(string path, byte[] data, Action<int> progressChanged = null)
    {
        // Exceptions propagate unwrapped here, unlike in SaveFileAsync.
        await currentHandle.UploadFileAsync(path, data, progressChanged);
    }
}

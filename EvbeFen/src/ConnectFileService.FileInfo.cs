/*
 * Gathers file information either from the open handle or from remote version and file lists,
 * returning it as FileInfoResult. The handle path runs synchronously on a thread-pool thread; the
 * download path awaits the version list, picks boot and main entries, and optionally looks up one
 * named file. Failures other than cancellation become a generic Exception with a resource message.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.WebApi.EcuConnectFilesDownloader;
using EvbeFen.WebApi.LansavexUpdateDownloader;

internal partial class ConnectFileService {
    public async Task<FileInfoResult> GetFileInfoByIdAsync(byte channel) {
        return await Task.Run(() => {
            try {
                bool canRead = currentHandle.CanRead();
                string version = currentHandle.GetVersion();
                string serialNumber = currentHandle.GetSerialNumber();
                bool hasCodeName = SecureChannel.GetCodeName(channel) != null;
                bool supported = SecureChannel.IsSupportedVersion(serialNumber);

                string? name = null;
                // The name is read only when the channel has a code name, the handle reports it
                // cannot read, and the serial number is supported; a failed read is logged as a
                // warning and leaves FileName null instead of failing the call.
                if ((hasCodeName && !canRead) & supported) {
                    try {
                        name = currentHandle.ReadNonEmptyString();
                    } catch {
                        Trace.TraceWarning(ResourceText.GetString(31831));
                    }
                }

                var result = new FileInfoResult {
                    Type = version,
                    Version = serialNumber,
                    FileName = name
                };

                return result;
            } catch {
                throw new Exception(ResourceText.GetString(31787));
            }
        });
    }

    /// <summary>
    /// Each wrapper here moves a synchronous member onto the thread pool so callers can await it.
    /// </summary>
    public async Task<byte> ReadActiveUnitAsync() {
        return await Task.Run(ReadActiveUnit);
    }

    public async Task ProcessDownloadAsync() {
        await Task.Run(ProcessDownload);
    }

    public async Task<string> FetchTokenAsync() {
        return await Task.Run(FetchToken);
    }

    public async Task<FileInfoResult> DownloadFilesAsync(CancellationToken cancellationToken, string? requestedFileName = null) {
        try {
            LansavexVersionInfo[] versions = await signalGate.GetVersionListAsync(cancellationToken);

            string? bootVersionFile = FindVersion(versions, LansavexVersionInfo.BootType);
            string? mainVersionFile = FindVersion(versions, LansavexVersionInfo.MainType);
            string? fileName = null;
            uint size = 0u;
            string? checksum = null;

            // Without a requested name, FileName and Checksum stay null and Size stays 0.
            if (requestedFileName != null) {
                EcuConnectFileInfo fileInfo = await FindEcuConnectFileAsync(requestedFileName, cancellationToken);
                fileName = ExtractFileName(fileInfo.FileName);
                size = fileInfo.Id;
                checksum = fileInfo.FileName;
            }

            var result = new FileInfoResult {
                Type = bootVersionFile,
                Version = mainVersionFile,
                FileName = fileName,
                Size = size,
                Checksum = checksum
            };

            return result;
        } catch (OperationCanceledException) {
            throw;
        } catch {
            throw new Exception(ResourceText.GetString(31869));
        }
    }
}

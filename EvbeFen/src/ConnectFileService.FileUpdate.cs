using System;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.WebApi.LansavexUpdateDownloader;

internal partial class ConnectFileService
{
    public async Task<bool> UpdateFilesAsync(LogMessageHandler handler, string fileName, CancellationToken cancellation)
    {
        // The holder shares one callback with every progress closure. A value of -1 marks a status
        // message without a percentage.
        ProgressHolder holder = new ProgressHolder();
        holder.Callback = handler;
        holder.Callback?.Invoke(ResourceText.GetString(32514), -1);

        try
        {
            // These steps run in sequence, and the mode byte read here selects both the file info
            // request and the code name below.
            await DeleteAsync(fileName);
            await ProcessDownloadAsync();
            string url = await FetchTokenAsync();
            byte mode = await ReadStatusCodeAsync();
            FileInfoResult result = await GetFileInfoByIdAsync(mode);

            // Any true result from Connect on the device's type or version aborts the update
            // before anything is downloaded.
            if (currentHandle.Connect(result.Type) || currentHandle.Connect(result.Version))
            {
                throw new Exception(ResourceText.GetString(31985));
            }

            string version = SecureChannel.GetCodeName(mode);
            // A code name is kept only when it is compatible with the device's current version and
            // file name. Otherwise null is passed on, which also turns off the file-name
            // comparison.
            if (version != null &&
                (connectionMode == ConnectionMode.Finished || connectionMode == ConnectionMode.Downloading))
            {
                bool finished = connectionMode == ConnectionMode.Finished;
                if (!SecureChannel.IsCodeCompatible(mode, result.Version, result.FileName, finished))
                {
                    version = null;
                }
            }

            FileInfoResult info = await GetFileInfoAsync(version, cancellation);

            // The file-name part is compared only when a code name survived and the device reports
            // a file name. It is not compared just because the server offers a different one.
            bool hasFileName = version != null && result.FileName != null;
            bool typeChanged = result.Type != info.Type;
            bool versionChanged = result.Version != info.Version;
            bool fileNameChanged = hasFileName && result.FileName != info.FileName;

            // If nothing differs, the method returns false and the finally block still closes the
            // handle.
            if (!typeChanged && !versionChanged && !fileNameChanged)
            {
                return false;
            }

            byte[] firstChunk = null;
            byte[] secondChunk = null;
            byte[] thirdChunk = null;

            // chunkCount is the "m" in "file n of m" and ranges from 1 to 3. For example, if only
            // the version and file name changed, the two parts show as 1 of 2 and 2 of 2.
            int chunkCount = 0;
            if (typeChanged)
            {
                chunkCount++;
            }
            if (versionChanged)
            {
                chunkCount++;
            }
            if (fileNameChanged)
            {
                chunkCount++;
            }

            // All parts are downloaded before any upload starts, so a cancelled or failed download
            // leaves the device untouched.
            int chunkIndex = 1;
            if (typeChanged)
            {
                FileProgressClosureA progress = new FileProgressClosureA();
                progress.Holder = holder;
                progress.FileName = string.Format(ResourceText.GetString(31954), ResourceText.GetString(31941),
                    chunkIndex, chunkCount);
                progress.Holder.Callback?.Invoke(progress.FileName, 0);
                firstChunk = await DownloadFileAsync(LansavexVersionInfo.BootType, url, cancellation,
                    progress.ReportFileProgressA);
                chunkIndex++;
            }

            if (versionChanged)
            {
                FileProgressClosureB progress = new FileProgressClosureB();
                progress.Holder = holder;
                progress.FileName = string.Format(ResourceText.GetString(31954), ResourceText.GetString(31941),
                    chunkIndex, chunkCount);
                progress.Holder.Callback?.Invoke(progress.FileName, 0);
                secondChunk = await DownloadFileAsync(LansavexVersionInfo.MainType, url, cancellation,
                    progress.ReportFileProgressB);
                chunkIndex++;
            }

            if (fileNameChanged)
            {
                FileProgressClosureC progress = new FileProgressClosureC();
                progress.Holder = holder;
                progress.FileName = string.Format(ResourceText.GetString(31954), ResourceText.GetString(31941),
                    chunkIndex, chunkCount);
                progress.Holder.Callback?.Invoke(progress.FileName, 0);
                // The file-name part comes through loadGate sized by info.Size, not through
                // DownloadFileAsync.
                thirdChunk = await loadGate.DownloadAsync(info.Size, cancellation, progress.ReportFileProgressC);
                chunkIndex++;
            }

            // Numbering restarts so the upload phase repeats the same n of m sequence as the
            // download phase.
            chunkIndex = 1;
            if (typeChanged)
            {
                PercentProgressClosureA progress = new PercentProgressClosureA();
                progress.Holder = holder;
                progress.FileName = string.Format(ResourceText.GetString(31954), ResourceText.GetString(31917),
                    chunkIndex, chunkCount);
                progress.Holder.Callback?.Invoke(progress.FileName, 0);
                await UploadFlashDataAsync(firstChunk, progress.ReportPercentA);
                chunkIndex++;
            }

            if (versionChanged)
            {
                PercentProgressClosureB progress = new PercentProgressClosureB();
                progress.Holder = holder;
                progress.FileName = string.Format(ResourceText.GetString(31954), ResourceText.GetString(31917),
                    chunkIndex, chunkCount);
                progress.Holder.Callback?.Invoke(progress.FileName, 0);
                await UploadFlashDataAsync(secondChunk, progress.ReportPercentB);
                chunkIndex++;
            }

            if (fileNameChanged)
            {
                PercentProgressClosureC progress = new PercentProgressClosureC();
                progress.Holder = holder;
                progress.FileName = string.Format(ResourceText.GetString(31954), ResourceText.GetString(31917),
                    chunkIndex, chunkCount);
                progress.Holder.Callback?.Invoke(progress.FileName, 0);
                // Only this part is uploaded in chunks, checked against the server's checksum.
                await UploadFileChunksAsync(info.Checksum, thirdChunk, progress.ReportPercentC);
                chunkIndex++;

                // The closing step runs only after the file-name part, and only in Finished mode.
                if (connectionMode == ConnectionMode.Finished)
                {
                    progress.Holder.Callback?.Invoke(ResourceText.GetString(31901), -1);
                    await CompleteUpdateAsync();
                }
            }

            return true;
        }
        finally
        {
            // The handle is closed on success, on the early false return and on exceptions alike.
            if (currentHandle != null)
            {
                CloseHandle();
            }
        }
    }

    public async Task LoadEntryAsync(string path)
    {
        await Task.Run(() => LoadEntry(path));
    }
}

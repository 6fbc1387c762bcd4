/*
 * Runs a context's work on the thread pool, uploads data in chunks while the context reports
 * progress, then steps progress from 30 to 96 over twenty one-second delays. Separately,
 * WaitForFileAsync polls the store once a second until currentName appears.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

internal partial class ConnectFileService
{
    private struct FileInfoResult
    {
        public string Type;
        public string Version;
        public string FileName;
        public uint Size;
        public string Checksum;
    }

    private enum ConnectionMode
    {
        Idle = 0,  // 0
        Downloading = 1,  // 1
        Finished = 2  // 2
    }

    private async Task UploadFileAsync(Action<int> progress, string path, byte[] data)
    {
        var context = new DownloadContext();
        context.owner = this;
        context.progress = progress;
        await Task.Run(new Action(context.RunCore));
        await currentHandle.UploadChunkedAsync(path, data, context.ReportProgress);

        for (var attempt = 0; attempt < 20; attempt++)
        {
            await Task.Delay(1000);
            // Integer division gives 30 at attempt 0 and 30 + 1330/20 = 96 at attempt 19, so this
            // loop never reports 100.
            context.progress(30 + (70 * attempt / 20));
        }
    }

    private async Task WaitForFileAsync()
    {
        // The loop runs 30 times (30000 down to 1000), and it checks before it waits, so a file
        // already present returns at once. After about 30 seconds without a match it throws.
        for (var remainingMs = 30000; remainingMs > 0; remainingMs -= 1000)
        {
            var names = store.GetFileNames();
            if (names.Contains(currentName))
                return;
            await Task.Delay(1000);
        }
        throw new Exception("Request to LansaVex server timed out. Please Try again later.");
    }
}

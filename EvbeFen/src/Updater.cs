using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Runs one update pass on a package from the store. It loads and verifies the package, reads what
/// is installed, compares it with the cloud versions, then downloads every changed part before
/// writing any of them.
/// </summary>
internal class Updater
{
    private readonly StoreProvider _store;
    private readonly IStringMapper _mapper;
    private string _currentName;
    private SecureChannel _channel;
    private ReleaseChannel _releaseChannel;
    private string _mappedName;

    private readonly CloudClient _cloud = new CloudClient();
    private readonly RecordClient _records = new RecordClient();

    public bool AllowNightly { get; set; }

    public event EventHandler<StatusEventArgs> StatusReported;

    public Updater(StoreProvider store, IStringMapper mapper)
    {
        if (store == null)
        {
            throw new ArgumentNullException(StringTable.GetString(36981));
        }
        _store = store;
        _mapper = mapper;
    }

    public Updater(StoreProvider store) : this(store, null)
    {
    }

    public async Task<bool> UpdateAsync(LogMessageHandler progress, CancellationToken cancellationToken)
    {
        return await UpdateAsync(null, progress, cancellationToken);
    }

    public async Task<bool> UpdateAsync(string packageName, LogMessageHandler progress, CancellationToken cancellationToken)
    {
        progress?.Invoke(StringTable.GetString(43006), -1);
        try
        {
            await LoadPackageAsync(packageName);
            await EnsureVerifiedAsync();
            string vin = await ReadVinAsync();
            byte status = await ReadStatusAsync();

            string deviceName = SecureChannel.GetDeviceName(status);
            if (deviceName == null)
            {
                throw new Exception(StringTable.GetString(42501));
            }

            UpdateInfo current = await ReadInstalledInfoAsync(status);
            if (_channel.Open(current.LocalPath) || _channel.Open(current.RemotePath))
            {
                throw new Exception(StringTable.GetString(42647));
            }

            IReadOnlyList<AdapterMode> modes = SecureChannel.GetModules(status, current.RemotePath, current.Checksum);
            string scriptName = SecureChannel.GetScriptName(status);
            // On non-stable channels without Fast mode the script step is dropped. The latest info
            // then carries no checksum, and the script never counts as changed.
            if (scriptName != null && IsNonStable(_releaseChannel) && !modes.Contains(AdapterMode.Fast))
            {
                scriptName = null;
            }

            UpdateInfo latest = await ResolveUpdateAsync(deviceName, scriptName, cancellationToken);

            // The script counts as changed only if both a script name and an installed checksum
            // exist. If the installed checksum could not be read, the script update is skipped.
            bool hasChecksum = scriptName != null && current.Checksum != null;
            bool mainChanged = current.LocalPath != latest.LocalPath;
            bool archiveChanged = current.RemotePath != latest.RemotePath;
            bool scriptChanged = hasChecksum && current.Checksum != latest.Checksum;
            if (!mainChanged && !archiveChanged && !scriptChanged)
            {
                // Nothing differs, so the result is false. The finally block still disconnects.
                return false;
            }

            // All downloads finish before the first write. A failed or cancelled download
            // therefore leaves the unit unwritten.
            byte[] mainData = null;
            byte[] archiveData = null;
            byte[] scriptData = null;

            // The total counts only the changed parts, so labels read as step of total. For
            // example, if main and script changed, the steps are 1 of 2 and 2 of 2.
            int total = 0;
            if (mainChanged)
            {
                total++;
            }
            if (archiveChanged)
            {
                total++;
            }
            if (scriptChanged)
            {
                total++;
            }

            int step = 1;
            if (mainChanged)
            {
                string label = string.Format(StringTable.GetString(42667), StringTable.GetString(42252), step, total);
                progress?.Invoke(label, 0);
                int version = GetMajorVersion(current.LocalPath);
                mainData = await DownloadFileAsync(FileEntry.FormatTypeName, deviceName, vin, version, cancellationToken,
                    (sender, e) => progress?.Invoke(label, e.ProgressPercentage));
                step++;
            }
            if (archiveChanged)
            {
                string label = string.Format(StringTable.GetString(42667), StringTable.GetString(42252), step, total);
                progress?.Invoke(label, 0);
                int version = GetMajorVersion(latest.LocalPath);
                archiveData = await DownloadFileAsync(FileEntry.FormatVersionName, deviceName, vin, version, cancellationToken,
                    (sender, e) => progress?.Invoke(label, e.ProgressPercentage));
                step++;
            }
            if (scriptChanged)
            {
                string label = string.Format(StringTable.GetString(42667), StringTable.GetString(42252), step, total);
                progress?.Invoke(label, 0);
                scriptData = await _records.DownloadBytesWithTokenAsync(latest.Size, cancellationToken,
                    (sender, e) => progress?.Invoke(label, e.ProgressPercentage));
                step++;
            }

            // The step is reset so that the write phase numbers again from 1 to total.
            step = 1;
            if (mainChanged)
            {
                string label = string.Format(StringTable.GetString(42667), StringTable.GetString(42292), step, total);
                progress?.Invoke(label, 0);
                await WriteImageAsync(mainData, percent => progress?.Invoke(label, percent));
                step++;
            }
            if (archiveChanged)
            {
                string label = string.Format(StringTable.GetString(42667), StringTable.GetString(42292), step, total);
                progress?.Invoke(label, 0);
                await WriteImageAsync(archiveData, percent => progress?.Invoke(label, percent));
                step++;
            }
            if (scriptChanged)
            {
                string label = string.Format(StringTable.GetString(42667), StringTable.GetString(42292), step, total);
                progress?.Invoke(label, 0);
                await ApplyScriptAsync(latest.FileName, scriptData, percent => progress?.Invoke(label, percent));
                step++;

                // After a nightly script, the package must reappear in the store listing under the
                // same name before the update counts as done.
                if (_releaseChannel == ReleaseChannel.Nightly)
                {
                    progress?.Invoke(StringTable.GetString(42066), -1);
                    await WaitForPackageAsync();
                }
            }

            return true;
        }
        finally
        {
            // _channel is null if loading failed before assignment. Otherwise every exit,
            // including the no-update return and exceptions, disconnects.
            if (_channel != null)
            {
                Disconnect();
            }
        }
    }

    private async Task LoadPackageAsync(string packageName)
    {
        // With no name given, exactly one package must be listed. Zero or several throws instead
        // of picking one.
        if (packageName == null)
        {
            string[] names = _store.ListNames();
            int count = names.Length;
            if (count == 0)
            {
                throw new Exception(StringTable.GetString(42597));
            }
            if (count != 1)
            {
                throw new Exception(StringTable.GetString(42709));
            }
            await LoadPackageAsync(names[0]);
            return;
        }

        ReleaseChannel releaseChannel = GetReleaseChannel(packageName);
        string mappedName = null;
        // Non-stable channels need a mapped name, which VerifyChannel later passes to Resolve.
        // Without a mapper this always throws.
        if (IsNonStable(releaseChannel))
        {
            mappedName = _mapper?.MapName(packageName);
            if (mappedName == null)
            {
                throw new Exception(StringTable.GetString(42528));
            }
        }

        // Access is checked before fetching, so a refused package is never opened.
        CheckAccess(packageName);
        Transport2 transport = await _store.FetchAsync(packageName);
        var channel = new SecureChannel(transport);
        // The fields are assigned only after Reset2 succeeds. On failure the store is flushed and
        // the previous state is kept.
        try
        {
            await Task.Run(() => channel.Reset2());
        }
        catch
        {
            _store.Flush();
            throw;
        }

        _currentName = packageName;
        _channel = channel;
        _releaseChannel = releaseChannel;
        _mappedName = mappedName;
    }

    /// <summary>
    /// Reopens the channel on the first listed stable package and updates only _channel and
    /// _currentName. The release channel and mapped name stay as they were.
    /// </summary>
    private async Task ReconnectStableAsync()
    {
        string[] names = _store.ListNames();
        foreach (string name in names)
        {
            if (GetReleaseChannel(name) != ReleaseChannel.Stable)
            {
                continue;
            }

            CheckAccess(name);
            Transport2 transport = await _store.FetchAsync(name);
            var channel = new SecureChannel(transport);
            channel.Reset2();
            _channel = channel;
            _currentName = name;
            return;
        }
        throw new Exception(StringTable.GetString(42363));
    }

    /// <summary>
    /// Callers must not use _channel after this until a reconnect assigns a new one.
    /// </summary>
    private void Disconnect()
    {
        _channel.Start();
        _channel = null;
        _store.Flush();
        _currentName = null;
    }

    /// <summary>
    /// StatusReported handlers grant access by leaving IsEnabled true. Refusal raises
    /// UnauthorizedAccessException, which WriteImageAsync passes on unwrapped.
    /// </summary>
    private void CheckAccess(string name)
    {
        var args = new StatusEventArgs(name);
        StatusReported?.Invoke(this, args);
        if (!args.IsEnabled)
        {
            throw new UnauthorizedAccessException(StringTable.GetString(37029));
        }
    }

    private async Task EnsureVerifiedAsync()
    {
        await Task.Run(() => VerifyIfClean());
    }

    private void VerifyChannel()
    {
        // Stable packages skip verification. Other channels resolve with the mapped name only when
        // the channel is not already available.
        if (_releaseChannel == ReleaseChannel.Stable)
        {
            return;
        }
        if (!_channel.IsAvailable())
        {
            ReadResult result = _channel.Resolve(_mappedName);
            if (result != ReadResult.Success)
            {
                throw new Exception(StringTable.GetString(38679));
            }
        }
    }

    private async Task<string> ReadVinAsync()
    {
        return await Task.Run(() => ReadVinOrThrow());
    }

    private async Task<byte> ReadStatusAsync()
    {
        return await Task.Run(() => ReadStatusOrThrow());
    }

    private async Task<UpdateInfo> ResolveUpdateAsync(string deviceName, string scriptName, CancellationToken cancellationToken)
    {
        try
        {
            FileEntry[] files = await _cloud.GetFilesAsync(deviceName, cancellationToken);
            string mainVersion = GetVersion(files, FileEntry.FormatTypeName);
            string archiveVersion = GetVersion(files, FileEntry.FormatVersionName);

            string checksum = null;
            uint size = 0u;
            string fileName = null;
            if (scriptName != null)
            {
                EcuConnectFile record = await FindRecordAsync(scriptName, cancellationToken);
                size = record.Id;
                checksum = GetFileVersion(record.FileName);
                fileName = record.FileName;
            }

            return new UpdateInfo
            {
                LocalPath = mainVersion,
                RemotePath = archiveVersion,
                Checksum = checksum,
                Size = size,
                FileName = fileName,
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown as is, so it is not turned into the generic lookup error.
            throw;
        }
        catch
        {
            throw new Exception(StringTable.GetString(42441));
        }
    }

    private async Task<UpdateInfo> ReadInstalledInfoAsync(byte status)
    {
        return await Task.Run(() => ReadInstalledInfo(status));
    }

    private UpdateInfo ReadInstalledInfo(byte status)
    {
        try
        {
            bool hasErrors = _channel.HasErrors();
            string version = _channel.ReadVersion();
            string serial = _channel.ReadSerial();
            IReadOnlyList<AdapterMode> modes = SecureChannel.GetModules(status, serial, null);
            bool hasScript = SecureChannel.GetScriptName(status) != null;
            bool normalMode = modes.Contains(AdapterMode.Normal);

            string checksum = null;
            // The checksum is read only with a script, no errors and Normal mode. A read failure
            // is just logged and leaves it null.
            if (hasScript && !hasErrors && normalMode)
            {
                try
                {
                    checksum = _channel.ReadChecksum();
                }
                catch
                {
                    Trace.TraceWarning(StringTable.GetString(42165));
                }
            }

            return new UpdateInfo
            {
                LocalPath = version,
                RemotePath = serial,
                Checksum = checksum,
            };
        }
        catch
        {
            throw new Exception(StringTable.GetString(43787));
        }
    }

    private async Task<byte[]> DownloadFileAsync(string type, string deviceName, string vin, int version, CancellationToken cancellationToken, DownloadProgressChangedEventHandler progressHandler)
    {
        try
        {
            return await _cloud.DownloadFileAsync(type, deviceName, vin, version, cancellationToken, progressHandler);
        }
        catch (WebException)
        {
            throw new Exception(StringTable.GetString(43890));
        }
    }

    private async Task<EcuConnectFile> FindRecordAsync(string prefix, CancellationToken cancellationToken)
    {
        // Exactly one record must start with the prefix, compared case-insensitively. Zero or
        // several matches throws.
        EcuConnectFile[] records = await _records.FetchRecordsWithTokenAsync(StringTable.GetString(43918), cancellationToken);
        EcuConnectFile[] matches = records
            .Where(r => r.FileName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
            .ToArray();
        if (matches.Length == 0)
        {
            throw new Exception(StringTable.GetString(43993));
        }
        if (matches.Length > 1)
        {
            throw new Exception(StringTable.GetString(43413));
        }
        return matches[0];
    }

    /// <summary>
    /// Returns 2 at or above the threshold version and 1 below it. An unparsable version string
    /// throws.
    /// </summary>
    private int GetMajorVersion(string version)
    {
        var current = new Version(version);
        var threshold = new Version(StringTable.GetString(38739));
        return current >= threshold ? 2 : 1;
    }

    private async Task WriteImageAsync(byte[] data, Action<int> progress)
    {
        try
        {
            // Preparing and finishing block on Thread.Sleep and Wait, so they run on pool threads.
            await Task.Run(() => PrepareForWrite());
            await _channel.WriteImageAsync(data, progress);
            await Task.Run(() => FinishWrite());
        }
        catch (UnauthorizedAccessException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new Exception(StringTable.GetString(43074), ex);
        }
    }

    private async Task ApplyScriptAsync(string fileName, byte[] data, Action<int> progress)
    {
        try
        {
            if (_releaseChannel == ReleaseChannel.Stable)
            {
                await InstallFilesAsync(fileName, data, progress);
            }
            else
            {
                await ExecuteScriptAsync(fileName, data, progress);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(StringTable.GetString(43185), ex);
        }
    }

    private async Task InstallFilesAsync(string fileName, byte[] data, Action<int> progress)
    {
        await _channel.InstallAsync(fileName, data, progress);
    }

    private async Task ExecuteScriptAsync(string fileName, byte[] data, Action<int> progress)
    {
        await Task.Run(() => VerifyChannel());
        // The script run fills 0–30%. Twenty one-second waits then report 30 to 96. For example, i
        // = 19 gives 30 + 1330 / 20 = 96 with integer division.
        await _channel.RunScriptAsync(fileName, data, percent => progress?.Invoke(30 * percent / 100));
        for (int i = 0; i < 20; i++)
        {
            await Task.Delay(1000);
            progress.Invoke(30 + 70 * i / 20);
        }
    }

    private async Task WaitForPackageAsync()
    {
        // Polls the listing once per second, 30 times in all, before giving up.
        for (int remaining = 30000; remaining > 0; remaining -= 1000)
        {
            string[] names = _store.ListNames();
            if (names.Contains(_currentName))
            {
                return;
            }
            await Task.Delay(1000);
        }
        throw new Exception(StringTable.GetString(43610));
    }

    private static string GetVersion(IEnumerable<FileEntry> files, string type)
    {
        // First throws when no entry has the type. ResolveUpdateAsync replaces that with its own
        // error.
        return files.First(f => f.Type == type).Version;
    }

    private static string GetFileVersion(string fileName)
    {
        // The version is the second underscore-separated part of the name without extension. For
        // example, "abc_12_x.bin" gives "12".
        string[] parts = System.IO.Path.GetFileNameWithoutExtension(fileName).Split('_');
        if (parts.Length < 2)
        {
            throw new Exception(StringTable.GetString(38722));
        }
        string version = parts[1];
        return version;
    }

    private ReleaseChannel GetReleaseChannel(string name)
    {
        // Prefixes are tested in this order and the first match wins. AllowNightly only switches
        // the first prefix between Nightly and Beta. Unknown prefixes throw.
        if (name.StartsWith(StringTable.GetString(38810), StringComparison.Ordinal))
        {
            return AllowNightly ? ReleaseChannel.Nightly : ReleaseChannel.Beta;
        }
        if (name.StartsWith(StringTable.GetString(38799), StringComparison.Ordinal))
        {
            return ReleaseChannel.Lts;
        }
        if (name.StartsWith(StringTable.GetString(38452), StringComparison.Ordinal))
        {
            return ReleaseChannel.Stable;
        }
        throw new NotSupportedException(StringTable.GetString(38447));
    }

    private bool IsNonStable(ReleaseChannel releaseChannel)
    {
        switch (releaseChannel)
        {
            case ReleaseChannel.Beta:
            case ReleaseChannel.Nightly:
            case ReleaseChannel.Lts:
                return true;
            default:
                return false;
        }
    }

    private void VerifyIfClean()
    {
        if (!_channel.HasErrors())
        {
            VerifyChannel();
        }
    }

    private string ReadVinOrThrow()
    {
        try
        {
            return _channel.ReadVin();
        }
        catch
        {
            throw new Exception(StringTable.GetString(38479));
        }
    }

    private byte ReadStatusOrThrow()
    {
        try
        {
            return _channel.ReadStatusByte();
        }
        catch
        {
            throw new Exception(StringTable.GetString(38553));
        }
    }

    private void PrepareForWrite()
    {
        // A channel that already reports errors skips the whole preparation.
        if (_channel.HasErrors())
        {
            return;
        }

        VerifyChannel();
        _channel.Restart();
        if (_releaseChannel == ReleaseChannel.Stable)
        {
            Disconnect();
            Thread.Sleep(2000);
            ReconnectStableAsync().Wait();
        }
        else
        {
            Thread.Sleep(1000);
        }

        // After the restart the channel must report errors. If it does not, the write is aborted.
        if (!_channel.HasErrors())
        {
            throw new Exception(StringTable.GetString(38570));
        }
    }

    private void FinishWrite()
    {
        // Stable suspends, reconnects from the store and waits 2 s. Other channels resume in place
        // and wait 2 s.
        if (_releaseChannel == ReleaseChannel.Stable)
        {
            _channel.Suspend();
            Disconnect();
            Thread.Sleep(2000);
            ReconnectStableAsync().Wait();
            return;
        }
        _channel.Resume();
        Thread.Sleep(2000);
    }

    /// <summary>
    /// For installed info, LocalPath holds the version and RemotePath the serial. For cloud info,
    /// they hold the two file versions, and Size holds the record Id.
    /// </summary>
    private struct UpdateInfo
    {
        public string LocalPath;
        public string RemotePath;
        public string Checksum;
        public uint Size;
        public string FileName;
    }

    private enum ReleaseChannel
    {
        Stable = 0,
        Beta = 1,
        Nightly = 2,
        Lts = 3,
    }
}

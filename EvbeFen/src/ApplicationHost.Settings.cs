partial class ApplicationHost
{
    partial void ApplySettingsTuner() => ApplyTuner(SettingsManager.Instance.Tuner);

    partial void StartSettingsManager()
    {
        // The transport must be assigned before RefreshResources and before any screen lists interfaces.
        SettingsManager.Instance.Transport = new DeviceConnector(this, System.IO.Path.Combine(AppHost.FilesDirectory, "BleDevices.json"));
        // The clients' credentials (the event queue's among them), as generation B's app class hands them on.
        DownloaderBase.Credentials2 = CredentialCacheBuilder.BuildCredentialCache();
        SettingsManager.Instance.RefreshResources();
    }
}

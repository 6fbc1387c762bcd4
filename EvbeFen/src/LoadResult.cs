/// <summary>
/// What reading the interface's status found (SettingsManager.ReadStatusAsync): ready, or why the vehicle
/// cannot be loaded yet.
/// </summary>
internal enum LoadResult
{
    /// <summary>
    /// Callers test for Ready (MainViewController) or Success (DetailPage, LoadPageView, SettingsPage): one result.
    /// </summary>
    Success,
    Ready = Success,
    PasscodeSetupRequired,
    PasscodeRequired,
    DeviceNotConnected,
    DeviceUpdateRequired,
    AccessDenied,
    AccessExpired,
    ServiceUnavailable
}

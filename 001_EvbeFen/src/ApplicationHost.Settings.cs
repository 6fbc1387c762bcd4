partial class ApplicationHost
{
    partial void ApplySettingsTuner() => ApplyTuner(SettingsManager.Instance.Tuner);
}

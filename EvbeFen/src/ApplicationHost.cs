using System;
using Android.App;
using Android.Runtime;

/// <summary>
/// The app object of the view controller screens: starts AppHost and holds the theme of the
/// chosen tuner.
/// </summary>
[Application]
partial class ApplicationHost : Application
{
    public ApplicationHost(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    /// <summary>
    /// The colour set of the current tuner's theme.
    /// </summary>
    public ThemeColorSet CurrentTheme { get; private set; } = ThemeFactory.CreateTheme(ThemeKind.Default);

    public override void OnCreate()
    {
        base.OnCreate();

        // AppHost comes first: the log and the settings read its folders.
        AppHost.Initialize(this);
        TraceLogger.Initialize();
        // The file folders, as MainApplication makes generation B's.
        LogFiles.EnsureDirectories();
        ApplySettingsTuner();
        StartSettingsManager();
        CreateNotificationChannel();
    }

    /// <summary>
    /// The channel the logging service posts on (ChannelIds.DataLog), made as MainApplication makes it.
    /// </summary>
    void CreateNotificationChannel()
    {
        if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            ((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(new NotificationChannel(ChannelIds.DataLog, "General Notifications", NotificationImportance.Default));
    }

    /// <summary>
    /// Takes the theme of the given tuner; screens made from now on show it.
    /// </summary>
    public void ApplyTuner(ThemeKind tuner)
    {
        CurrentTheme = ThemeFactory.CreateTheme(tuner);
    }

    /// <summary>
    /// Applies the saved tuner's theme at start-up (ApplicationHost.Settings.cs).
    /// </summary>
    partial void ApplySettingsTuner();

    /// <summary>
    /// Gives the state manager its transport and refreshes its resources (ApplicationHost.Settings.cs), as
    /// MainApplication does for generation B.
    /// </summary>
    partial void StartSettingsManager();
}

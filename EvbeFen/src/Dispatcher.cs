using System;
using System.IO;
using Android.Content;

/// <summary>
/// The generation-B app statics: paths, version, screen size and posting to the main thread.
/// AppHost is its generation-A twin, and the shared parts hand on to it.
/// </summary>
internal static class Dispatcher
{
    static Context appContext;

    public static void Initialize(Context context)
    {
        appContext = context;
        AppHost.Initialize(context);
    }

    public static string Version { get { return appContext.PackageManager.GetPackageInfo(appContext.PackageName, 0).VersionName; } }
    public static string OsVersion { get { return AppHost.OsVersion; } }
    public static string AppName { get { return AppHost.AppLabel; } }

    /// <summary>
    /// The telemetry source names: the package name and the version.
    /// </summary>
    public static string PackageName { get { return appContext.PackageName; } }

    /// <summary>
    /// The resource-update flag: downloaded resources in the local folder override the bundled ones.
    /// </summary>
    public static bool UseResourceUpdates { get { return AppHost.IsEnabled; } set { AppHost.IsEnabled = value; } }

    /// <summary>
    /// The local resource folder; the resource update is matched against Version.
    /// </summary>
    public static string ResourceDirectory { get { return AppHost.FilesDirectory; } }

    /// <summary>
    /// The device's storage root; the app's own folders sit under it.
    /// </summary>
    public static string FolderPath { get { return Path.GetDirectoryName(appContext.FilesDir.AbsolutePath); } }
    public static string RootDirectory { get { return appContext.FilesDir.AbsolutePath; } }
    public static string CacheDirectory { get { return AppHost.CacheDirectory; } }
    public static string TemporaryDir { get { string path = Path.Combine(CacheDirectory, "temp"); Directory.CreateDirectory(path); return path; } }

    public static int ScreenWidth { get { return AppHost.GetScreenSizeDp().Item1; } }
    public static int ScreenHeight { get { return AppHost.GetScreenSizeDp().Item2; } }

    /// <summary>
    /// Opens a bundled resource, or its downloaded replacement while resource updates are on.
    /// </summary>
    public static Stream OpenRead(string fileName) { return AppHost.OpenFile(fileName); }

    /// <summary>
    /// Runs the action later on the main looper.
    /// </summary>
    public static void Post(Action action) { AppHost.RunOnMainThread(action); }
}

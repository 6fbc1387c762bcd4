/*
 * Wraps Android host services for the app. AppHost keeps the application context and asset manager
 * that Initialize stores, and its file, directory, label, version and screen members read them, so
 * Initialize must run before those members are used. OpenFile prefers a copy in the private files
 * folder while IsEnabled is true and otherwise opens the packaged asset. The static constructor
 * sets IsEnabled to true and computes the emulator flag once from build properties. ArchiveEntry,
 * NameIndexPair and AddressRange are small read-only holders, and AddressRange tests containment
 * and overlap on half-open ranges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using File = System.IO.File;

#region AppHost
internal static class AppHost
{
    public static bool IsEnabled { get { return isEnabled; } set { isEnabled = value; } }
    public static string RuntimeTag { get { return StringTable.GetString(12763); } }
    public static string OsVersion { get { return Android.OS.Build.VERSION.Release; } }
    /// <summary>
    /// Reading AssetCacheDirectory creates that folder, so the Exists test passes and the folder is
    /// deleted with all its contents on each call; the next read of the property recreates it
    /// empty.
    /// </summary>
    public static void Initialize(Android.Content.Context context)
    {
        appContext = context;
        assetManager = context.Resources.Assets;
        if(System.IO.Directory.Exists(AssetCacheDirectory))
            System.IO.Directory.Delete(AssetCacheDirectory, true);
    }

    /// <summary>
    /// A file in FilesDirectory with the same name replaces the asset only while IsEnabled is true
    /// and the file exists; otherwise the asset manager stored by Initialize opens it. The caller
    /// owns and must dispose the returned stream.
    /// </summary>
    public static System.IO.Stream OpenFile(string fileName)
    {
        if(IsEnabled)
        {
            var localPath = Path.Combine(FilesDirectory, fileName);
            if(File.Exists(localPath)) return new System.IO.FileStream(localPath, FileMode.Open, FileAccess.Read);
        }
        return assetManager.Open(fileName);
    }

    /// <summary>
    /// GetDir creates the named private folder if it is missing, so the path returned here always
    /// exists.
    /// </summary>
    public static string FilesDirectory { get { return appContext.GetDir(StringTable.GetString(12776), FileCreationMode.Private).AbsolutePath; } }
    public static string CacheDirectory { get { return appContext.CacheDir.AbsolutePath; } }
    public static string AssetCacheDirectory
    {
        // CreateDirectory does nothing when the folder already exists, so each read is cheap and
        // always yields an existing folder.
        get { string path = Path.Combine(CacheDirectory, StringTable.GetString(12321)); System.IO.Directory.CreateDirectory(path); return path; }
    }
    /// <summary>
    /// The app's files folder: what Personal names on Android (elsewhere Personal may be empty, which put the
    /// app's files in the working folder).
    /// </summary>
    public static string DocumentsDirectory { get { return Android.App.Application.Context.FilesDir.AbsolutePath; } }
    public static string AppLabel
    {
        get
        {
            // A LabelRes of 0 means the label is not a string resource, so the plain label stored
            // in ApplicationInfo is used instead.
            var info = appContext.ApplicationInfo; int labelRes = info.LabelRes;
            if(labelRes != 0) return appContext.GetString(labelRes);
            return info.NonLocalizedLabel.ToString();
        }
    }
    public static string AppVersion
    {
        get
        {
            // From API 33 the PackageInfoFlags overload is used; older versions take the plain int
            // flags overload, with 0 asking for no extra data.
            var info = Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu
                ? appContext.PackageManager.GetPackageInfo(appContext.PackageName, PackageManager.PackageInfoFlags.Of(0L))
                : appContext.PackageManager.GetPackageInfo(appContext.PackageName, 0);
            // From API 28 LongVersionCode is read; earlier versions use the int VersionCode.
            // Either way code holds only digits.
            string versionName = info.VersionName; int versionCode = info.VersionCode; string code = Build.VERSION.SdkInt >= BuildVersionCodes.P ? info.LongVersionCode.ToString() : versionCode.ToString();
            if(code == StringTable.GetString(12381)) code = StringTable.GetString(12397);
            return FormatVersion(versionName, code);
        }
    }
    /// <summary>
    /// Post queues the action on the main looper and returns at once, so the action runs later on
    /// the UI thread, not before this call returns.
    /// </summary>
    public static void RunOnMainThread(System.Action action) { Android.OS.Handler handler = new Android.OS.Handler(Android.OS.Looper.MainLooper); handler.Post(action); }
    public static string GetNullString() { return null; }
    /// <summary>
    /// Pixel sizes are divided by ScaledDensity and truncated, so 1080 px at 2.75 gives 392, not
    /// 393.
    /// </summary>
    public static System.ValueTuple<int, int> GetScreenSizeDp()
    {
        int width;
        int height;
        float density;
        Android.Views.IWindowManager windowManager = appContext.GetSystemService(StringTable.GetString(14094)).JavaCast<Android.Views.IWindowManager>();
        // API 31 and later read the current window bounds; older versions ask the default display
        // for its real full-screen metrics.
        if(Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
        {
            Android.Views.WindowMetrics windowMetrics = windowManager.CurrentWindowMetrics;
            width = windowMetrics.Bounds.Width();
            height = windowMetrics.Bounds.Height();
            density = appContext.Resources.DisplayMetrics.ScaledDensity;
        }
        else
        {
            Android.Util.DisplayMetrics displayMetrics = new Android.Util.DisplayMetrics();
            windowManager.DefaultDisplay.GetRealMetrics(displayMetrics);
            width = displayMetrics.WidthPixels;
            height = displayMetrics.HeightPixels;
            density = displayMetrics.ScaledDensity;
        }
        var widthDp = (int)(width / density);
        var heightDp = (int)(height / density);
        return (widthDp, heightDp);
    }
    /// <summary>
    /// Runs once before first use of AppHost, so isEmulator is fixed for the process from
    /// Fingerprint, Model, Manufacturer, Brand, Device and Product.
    /// </summary>
    static AppHost()
    {
        isEnabled = true;
        isEmulator = Android.OS.Build.Fingerprint.StartsWith(StringTable.GetString(13887), StringComparison.InvariantCulture) || Android.OS.Build.Fingerprint.StartsWith(StringTable.GetString(13865), StringComparison.InvariantCulture) || Android.OS.Build.Model.Contains(StringTable.GetString(13905)) || Android.OS.Build.Model.Contains(StringTable.GetString(13894)) || Android.OS.Build.Model.Contains(StringTable.GetString(14014)) || Android.OS.Build.Model.Contains(StringTable.GetString(13992)) || Android.OS.Build.Manufacturer.Contains(StringTable.GetString(14025)) || (Android.OS.Build.Brand.StartsWith(StringTable.GetString(13887), StringComparison.InvariantCulture) && Android.OS.Build.Device.StartsWith(StringTable.GetString(13887), StringComparison.InvariantCulture)) || Android.OS.Build.Product.Equals(StringTable.GetString(13905));
    }
    private static bool isEnabled;
    private static Android.Content.Context appContext;
    private static Android.Content.Res.AssetManager assetManager;
    private static readonly bool isEmulator;
    public static bool IsEmulatorDevice { get { return isEmulator; } }
    /// <summary>
    /// Null or empty arguments, a name with characters other than digits and dots, or a code with
    /// non-digits throw. A name with more than two dots is rejected; one with fewer gets one table
    /// piece appended per missing dot, so "4" gets two and "4.1" one, before the separator and the
    /// code are added.
    /// </summary>
    private static string FormatVersion(string versionName, string versionCode)
    {
        if(versionName == null) throw new System.ArgumentNullException(StringTable.GetString(14116));
        if(versionCode == null) throw new System.ArgumentNullException(StringTable.GetString(14145));
        if(versionName == "") throw new System.ArgumentException(StringTable.GetString(14275), StringTable.GetString(14116));
        if(versionCode == "") throw new System.ArgumentException(StringTable.GetString(14275), StringTable.GetString(14145));
        if(!versionName.All(ch => char.IsDigit(ch) || ch == '.')) throw new System.ArgumentException(StringTable.GetString(13855), StringTable.GetString(14116));
        if(!versionCode.All(ch => char.IsDigit(ch))) throw new System.ArgumentException(StringTable.GetString(13855), StringTable.GetString(14145));
        if(versionName.Count(ch => ch == '.') > 2) throw new System.ArgumentException(StringTable.GetString(13855), StringTable.GetString(14116));
        int dotCount = versionName.Count(ch => ch == '.');
        while(dotCount < 2) { versionName += StringTable.GetString(13840); dotCount++; }
        return versionName + StringTable.GetString(13837) + versionCode;
    }
}
#endregion


#region ArchiveEntry
internal class ArchiveEntry
{
    public ArchiveEntry(ushort kind, System.DateTime lastModified, uint checksum, string fileName)
    {
        this.kind = kind; this.lastModified = lastModified; this.checksum = checksum; this.fileName = fileName;
    }
    /// <summary>
    /// All four values are set only by the constructor and cannot change afterwards.
    /// </summary>
    public ushort Kind { get { return kind; } } private readonly ushort kind; public System.DateTime LastModified { get { return lastModified; } }
    private readonly System.DateTime lastModified; public uint Checksum { get { return checksum; } } private readonly uint checksum;
    public string FileName { get { return fileName; } } private readonly string fileName;
}
#endregion

#region NameIndexPair
internal struct NameIndexPair
{
    /// <summary>
    /// The default struct value has a null Name and an Index of 0.
    /// </summary>
    public NameIndexPair(string name, int index) { this.name = name; this.index = index; }
    private readonly string name;
    private readonly int index;
    public readonly string Name { get { return name; } }
    public readonly int Index { get { return index; } }
}
#endregion

#region AddressRange
internal struct AddressRange
{
    private readonly uint start;
    private readonly int length;
    public readonly uint Start { get { return start; } }
    public readonly int Length { get { return length; } }
    /// <summary>
    /// The sum is taken as long and then cast back, so Start 100 with Length 16 gives End 116, the
    /// first address past the range.
    /// </summary>
    public uint End { get { return (uint)((long)Start + Length); } }

    public AddressRange(uint start, int length) { this.start = start; this.length = length; }

    /// <summary>
    /// Start is included and End excluded, so a range of Length 0 contains no address.
    /// </summary>
    public bool Contains(uint address) { return address >= Start && address < End; }

    /// <summary>
    /// Each range's Start is tested against the other. End is exclusive, so ranges that only touch
    /// do not overlap.
    /// </summary>
    public bool Overlaps(AddressRange other)
    {
        if(Contains(other.Start)) return true;
        if(other.Contains(Start)) return true;
        return false;
    }

    public bool OverlapsAny(System.Collections.Generic.IEnumerable<AddressRange> ranges)
    {
        // An empty sequence yields false, and the loop stops at the first overlap found.
        foreach(var range in ranges) if(Overlaps(range)) return true;
        return false;
    }

    /// <summary>
    /// The table format string receives Start, End and Length as arguments 0, 1 and 2.
    /// </summary>
    public override string ToString() { return string.Format(StringTable.GetString(12309), Start, End, Length); }
}
#endregion

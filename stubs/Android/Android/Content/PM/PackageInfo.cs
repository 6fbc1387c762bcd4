// Stand-in of Android.Content.PM.PackageInfo: the app's version from its assembly.
namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        static System.Version Version => (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(PackageInfo).Assembly).GetName().Version;
        public string PackageName { get; set; }
        public string VersionName { get; set; } = Version.ToString(3);
        public int VersionCode { get; set; } = Version.Major * 10000 + Version.Minor * 100 + Version.Build;
        public long LongVersionCode => VersionCode;
    }
}

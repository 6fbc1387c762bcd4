// Stand-in of Android.Content.PM.PackageInfo: the app's version from its manifest.
namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; } = Res.Resources.Shared.VersionName;
        public int VersionCode { get; set; } = Res.Resources.Shared.VersionCode;
        public long LongVersionCode => VersionCode;
    }
}

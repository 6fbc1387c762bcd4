// Stand-in of Android.Content.PM.PackageManager: knows the one installed app; no hardware features.
namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureLocationGps = "android.hardware.location.gps";
        internal static readonly PackageManager Shared = new PackageManager();
        public Intent GetLaunchIntentForPackage(string packageName) =>
            new Intent(Intent.ActionMain) { Component = Android.App.ActivityThread.Current.LaunchComponent }.AddCategory(Intent.CategoryLauncher);
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { PackageName = packageName };
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { PackageName = packageName };
        public bool HasSystemFeature(string name) => false;

        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            PackageInfoFlags(long value) { Value = value; }
            public long Value { get; }
            public static PackageInfoFlags Of(long value) => new PackageInfoFlags(value);
        }
    }
}

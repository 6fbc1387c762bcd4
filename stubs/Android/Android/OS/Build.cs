// Stand-in of Android.OS.Build: describes the stand-in device (a desktop, API 33).
namespace Android.OS
{
    public static class Build
    {
        public static string Brand => "generic";
        public static string Device => "desktop";
        public static string Fingerprint => "desktop/dotnet";
        public static string Manufacturer => "dotnet";
        public static string Model => "Desktop";
        public static string Product => "desktop";
        public static string Tags => "release-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }
}

// Stand-in of Android.App.ActivityAttribute.
using System;
using Android.Content.PM;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
    }
}

// Stand-in of Android.Content.PM.ApplicationInfo: the application's label from the manifest.
namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        public int LabelRes { get; set; }
        public Java.Lang.ICharSequence NonLocalizedLabel { get; set; }
        public ApplicationInfoFlags Flags { get; set; }
    }
}

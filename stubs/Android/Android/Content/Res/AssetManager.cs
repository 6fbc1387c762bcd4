// Stand-in of Android.Content.Res.AssetManager: the app's assets, read from the Assets folder beside the program.
using System;
using System.IO;

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Shared = new AssetManager();

        // The folder holding the assets; set it to read another one.
        public static string Directory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Directory, fileName));
    }
}

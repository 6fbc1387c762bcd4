using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Android.Content;

/// <summary>
/// Copies a bundled asset out to the app's files in the background, once; a failure is only traced.
/// </summary>
internal static class AssetLoader
{
    public static void RunAssetTask(Context context, string assetName)
    {
        TaskExtensions.Forget(Task.Run(() =>
        {
            try
            {
                string target = Path.Combine(context.FilesDir.AbsolutePath, assetName);
                if (File.Exists(target))
                    return;
                using (Stream source = context.Assets.Open(assetName))
                using (Stream output = File.Create(target))
                    source.CopyTo(output);
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
            }
        }));
    }
}

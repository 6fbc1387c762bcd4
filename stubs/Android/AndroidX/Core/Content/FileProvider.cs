// Stand-in of AndroidX.Core.Content.FileProvider: a content:// uri naming the authority and the file's path.

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
            => Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}

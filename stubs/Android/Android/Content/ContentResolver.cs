// Stand-in of Android.Content.ContentResolver: opens file: and content: URIs as files of this machine.
using System.IO;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Shared = new ContentResolver();
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
        public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(uri.Path);
        public string GetType(Android.Net.Uri uri) => null;
    }
}

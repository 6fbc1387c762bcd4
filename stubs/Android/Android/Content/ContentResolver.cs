// Stand-in of Android.Content.ContentResolver: opens file: and content: URIs as files of this machine.
using System.IO;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeContent = "content";
        public const string SchemeFile = "file";
        internal static readonly ContentResolver Shared = new ContentResolver();
        // No content provider is on the stand-in device.
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
        public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(uri.Path);
        public string GetType(Android.Net.Uri uri) => null;
    }
}

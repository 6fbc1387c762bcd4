// Stand-in of Android.Net.Uri: a parsed URI string (scheme, path).
namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));
        public string Scheme { get { int i = text.IndexOf(':'); return i > 0 ? text.Substring(0, i) : null; } }
        public string Path
        {
            get
            {
                if (System.Uri.TryCreate(text, System.UriKind.Absolute, out var u)) return System.Uri.UnescapeDataString(u.AbsolutePath);
                return text;
            }
        }
        public string LastPathSegment { get { var p = Path; int i = p.TrimEnd('/').LastIndexOf('/'); return i >= 0 ? p.Substring(i + 1) : p; } }
        public override string ToString() => text;
    }
}

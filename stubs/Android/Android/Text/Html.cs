// Stand-in of Android.Text.Html: HTML made plain text (line breaks kept, tags dropped, entities decoded).
using System.Text.RegularExpressions;

namespace Android.Text
{
    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source ?? "", @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>|</li>|</h\d>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return new SpannableString(System.Net.WebUtility.HtmlDecode(text).Trim());
        }
    }
}

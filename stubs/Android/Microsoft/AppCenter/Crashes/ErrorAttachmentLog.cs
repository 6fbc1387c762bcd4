// Stand-in of Microsoft.AppCenter.Crashes.ErrorAttachmentLog: a text attached to a crash report.
namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName };
        }
    }
}

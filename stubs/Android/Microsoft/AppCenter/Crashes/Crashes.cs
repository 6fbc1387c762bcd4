// Stand-in of Microsoft.AppCenter.Crashes.Crashes: records and sends nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments) { }
    }
}

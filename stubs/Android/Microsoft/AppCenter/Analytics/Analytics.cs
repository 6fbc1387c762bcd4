// Stand-in of Microsoft.AppCenter.Analytics.Analytics: records nothing.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) { }
    }
}

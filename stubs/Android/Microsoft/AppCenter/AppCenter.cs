// Stand-in of Microsoft.AppCenter.AppCenter (analytics and crash reporting): starts nothing and records nothing.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) { }
    }
}

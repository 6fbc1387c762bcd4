// Stand-in of AndroidX.Core.Content.ContextCompat: hands on to the context's own permission check; the main executor posts to the main loop.
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
        public static Java.Util.Concurrent.IExecutor GetMainExecutor(Context context) => new MainExecutor();

        class MainExecutor : Java.Util.Concurrent.IExecutor
        {
            public void Execute(Java.Lang.IRunnable command) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(command);
        }
    }
}

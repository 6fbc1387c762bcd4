/*
 * Launcher activity that hosts a single process-wide controller tree and imports files that other
 * apps open with it. On a fresh start OnCreate builds the root once: the menu on the very first
 * run (which also clears and saves the first-run flag), otherwise the dashboard, wrapped in a
 * navigation controller. It then passes the launch intent to the import path; later intents arrive
 * through OnNewIntent. A static creation counter spots duplicate instances and finishes them at
 * once, and OnDestroy kills the process when the last finishing instance goes. Imports resolve a
 * path from a file or content URI, choose a handler by extension and report the outcome in a
 * dialog.
 */
namespace DrareTo
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.AppCompat.App;
    using EvbeFen.Android.Viewtiful;

    // SingleTask keeps one instance per task, so opening a file while the activity runs delivers
    // the intent to OnNewIntent rather than OnCreate; the file filters repeat one pattern with one
    // more dot-separated segment per filter for .edf and .elp endings, and the last filter takes
    // any content URI of any MIME type.
    [Activity(Label = "ECU Connect", MainLauncher = true, Icon = "@mipmap/ic_launcher", LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\.edf", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\.edf", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\.edf", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\.edf", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\..*\\.edf", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\..*\\..*\\.edf", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\..*\\..*\\..*\\.edf", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\..*\\..*\\..*\\..*\\.edf", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\.elp", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\.elp", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\.elp", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\.elp", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\..*\\.elp", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\..*\\..*\\.elp", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\..*\\..*\\..*\\.elp", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\..*\\..*\\..*\\..*\\..*\\..*\\..*\\.elp", DataMimeType = "*/*")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "content", DataMimeType = "*/*")]
       public class MainActivity :
       ViewControllerActivity
    {
        // Tales how many times the activity was created since the app was last killed
        private static int creationCount = 0;
        // Static, so the controller tree outlives activity recreation within the process and every
        // instance shares it through ViewController.
        private static ViewController mainView;

        public override ViewController ViewController => mainView;

        public override string ActivityId => "EcuConnect";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme is applied before base.OnCreate so views created by the base pick it up.
            SetTheme(((ApplicationHost)Application).CurrentTheme.StyleResourceId);

            // The tree is built on a fresh launch, or when saved state exists but the static view
            // was lost with the process; a recreation such as rotation, with mainView still set,
            // reuses it and leaves the counter alone.
            if (savedInstanceState == null || mainView == null)
            {
                ++creationCount;
                // Log useful debugging info
                System.Diagnostics.Trace.TraceInformation($"OnCreate for new MainActivity, launch intent is {this.Intent}");
                if (this.Intent.Extras != null)
                    System.Diagnostics.Trace.TraceInformation("Extras included " + this.Intent.Extras.ToString());
                System.Diagnostics.Trace.TraceInformation($"Default launch intent for package would be {this.PackageManager.GetLaunchIntentForPackage(this.PackageName)}");
                // Referrer is only available from API 22 (LollipopMr1) on.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
                    System.Diagnostics.Trace.TraceInformation($"Launch referrer is {this.Referrer}");
                System.Diagnostics.Trace.TraceInformation($"TaskId is {TaskId}");
                System.Diagnostics.Trace.TraceInformation(string.Format(StringTable.GetString(73561), savedInstanceState));
                System.Diagnostics.Trace.TraceInformation(string.Format(StringTable.GetString(71892), mainView));
                // For example, the first instance raises the count to 1; a second new OnCreate
                // before that one is destroyed raises it to 2 and lands here.
                if (creationCount > 1)
                {
                    // We were created a second time without the original instance being destroyed - something is wrong.
                    // This shouldn't usually happen - re-orienting or popping the app off to view something else shouldn't recreate the activity.
                    // This is known to happen if the user leaves the app and a notification leads the system to re-launch the app.

                    // First make sure we bail out of this instance, otherwise we'll keep seeing the problem
                    System.Diagnostics.Trace.TraceError("Aborting duplicate instance of MainActivity");
                    // base.OnCreate must still run before Finish because Android requires the
                    // super call; finishing then reaches OnDestroy with IsFinishing true, taking
                    // the count back from 2 to 1.
                    AbortActivityLaunch();
                    base.OnCreate(savedInstanceState);
                    Finish();
                    return;
                }
                else
                {
                    // Determine if this is first run of the app
                    var settings = SettingsManager.Instance.Settings;
                    // The flag is cleared and saved before the menu is built, so the next launch
                    // goes straight to the dashboard.
                    if (settings.IsFirstRun)
                    {
                        settings.IsFirstRun = false;
                        settings.Save();
                        mainView = new MenuController();
                    }
                    else
                    {
                        mainView = new DashboardViewController();
                    }

                    // From here mainView refers to the navigation wrapper, with the chosen
                    // controller as its root.
                    mainView = new NavigationController(mainView);
                    // Runs only after the tree exists, so a file opened through the association is
                    // imported on a cold start too.
                    HandleIntent(this.Intent);
                }
            }

            base.OnCreate(savedInstanceState);
            // Lets content draw behind the system bars, so views must handle insets themselves.
            AndroidX.Core.View.WindowCompat.SetDecorFitsSystemWindows(this.Window, false);
        }

        protected override void OnDestroy()
        {
            // Only finishing destroys are counted, matching OnCreate, which does not count
            // recreations; a rotation neither raises nor lowers the count.
            if (this.IsFinishing)
            {
                System.Diagnostics.Trace.TraceInformation(StringTable.GetString(73537));
                --creationCount;
                if (creationCount == 0)
                {
                    System.Diagnostics.Trace.TraceInformation("MainActivity is being destroyed, never to return.");
                    // With one instance, closing it takes the count from 1 to 0 and ends the
                    // process, which also clears the static view and counter for the next launch.
                    Process.KillProcess(Process.MyPid());
                }
            }

            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // The new intent is handed over directly, because the activity's Intent property still
            // holds the launch intent.
            HandleIntent(intent);
        }

        private void HandleIntent(Intent intent)
        {
            // Launcher intents carry no ActionView, so only file-open intents reach the import
            // path.
            if (intent == null)
                return;

            // Check if the activity was re-launched with a file to import
            if (intent.Action == Intent.ActionView)
                HandleImport(intent);
        }

        /// <summary>
        /// Handles imports via the file type association in the application manifest.
        /// </summary>
        private void HandleImport(Intent intent)
        {
            // filename doubles as the dialog message: a description on success, or "Unknown" or
            // the exception text on failure.
            var filename = "";
            bool err = false;
            try
            {
                // If the scheme is of our own "content" scheme then we received a uri to the file - resolve it to the path
                string path = null;
                // For content URIs the path comes from the provider's _data column and may be
                // null.
                if (intent.Scheme == ContentResolver.SchemeContent)
                {
                    path = GetFilePathFromUri(intent.Data);
                }
                else if (intent.Scheme == ContentResolver.SchemeFile)
                {
                    // For file URIs only the last segment is taken, which is enough to read the
                    // extension.
                    path = intent.Data.LastPathSegment;
                }
                else
                {
                    throw new Exception("Only \"file\" and \"content\" schemes are supported.");
                }

                // A path that cannot be resolved is thrown here and reported by the catch as an
                // import error.
                if (path == null)
                {
                    throw new Exception("Could not resolve compatible file path from incoming file.");
                }

                // Find file extension
                var ext = System.IO.Path.GetExtension(path);
                // Lower-casing lets ".EDF" match as well.
                switch (ext.ToLower())
                {
                    case ".edf":
                        filename = "EvbeFen Flash Data EDF file";
                        // Failures while reading the stream surface in the catch below and show as
                        // an error dialog.
                        HandleImportEdf(intent);
                        break;

                    default:
                        filename = "Unknown";
                        err = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                filename = ex.Message;
                err = true;
            }

            // A dialog appears in every case; its Ok button only dismisses it.
            var title = err ? "Import Error" : "Imported";
            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this).SetTitle(title).SetMessage(filename)
                .SetPositiveButton("Ok", (sender, e) => { }).Create();
            dialog.Show();
        }

        private void HandleImportEdf(Intent intent)
        {
            // The stream is opened from the intent's original URI through the ContentResolver,
            // whichever scheme was used.
            var stream = this.ContentResolver.OpenInputStream(intent.Data);
            // The screen size in dp is passed along with the data stream.
            var (width, height) = AppHost.GetScreenSizeDp();
            BlockWriter.ReadVehicleFromZipStream(stream, width, height);
        }

        private void HandleImportRom(Intent intent)
        {
            var stream = this.ContentResolver.OpenInputStream(intent.Data);
            LogFiles.SaveToStream(FileKind.Rom, stream);
        }

        private void HandleImportElp(Intent intent)
        {
            var stream = this.ContentResolver.OpenInputStream(intent.Data);
            LogFiles.SaveToStream(FileKind.LogProfile, stream);
        }

        /// <summary>
        /// Try get the full file path from a content:// type URI
        /// </summary>
        private string GetFilePathFromUri(Android.Net.Uri uri)
        {
            try
            {
                // The using block disposes the cursor on every return path.
                using (var cursor = ContentResolver.Query(uri, null, null, null, null))
                {
                    // A null or empty cursor means the provider returned no row for this URI.
                    if (cursor == null || !cursor.MoveToFirst())
                        return null;

                    var dataIndex = cursor.GetColumnIndex("_data");
                    // GetColumnIndex returns -1 when the provider does not expose a _data column.
                    if (dataIndex == -1)
                        return null;

                    return cursor.GetString(dataIndex);
                }
            }
            catch (Exception ex)
            {
                // Any query failure is logged and treated the same as an unresolved path.
                System.Diagnostics.Trace.TraceWarning("Couldn't resolve path from uri: " + ex.Message);
                return null;
            }
        }
    }
}

using System;
using System.Linq;

internal static class FileShareHelper
{
    private const string FileProviderAuthority = "com.evbefen.fileprovider";

    /// <summary>
    ///     Sends a group of files via the android sharesheet.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="items">The files to send.</param>
    public static void ShareItems(Android.Content.Context context, System.Collections.Generic.IEnumerable<LoaderSettings> items)
    {
        var mimeType = GetMimeType(items);
        var title = GetTitle(items);
        // URIs are resolved last, after the MIME type and title. An unsupported kind therefore
        // throws before any file is copied or written to the cache.
        var uris = GetItemUris(context, items);

        ShareUris(context, mimeType, title, uris);
    }

    /// <summary>
    ///     Sends a file via the android sharesheet.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="item">The file to send.</param>
    public static void ShareItem(Android.Content.Context context, LoaderSettings item)
    {
        string mimeType;
        string title;
        Android.Net.Uri uri;

        mimeType = GetMimeType(item);
        title = GetTitle(item);
        uri = GetItemUri(context, item);

        ShareUri(context, mimeType, title, uri);
    }

    /// <summary>
    ///     Sends a file via the android sharesheet.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="path">The file path to send.</param>
    public static void ShareFile(Android.Content.Context context, string path)
    {
        var   mimeType   = ResourceText.GetString(847698);
        var   title   = ResourceText.GetString(847677);
        var uri = GetPathUri(context, path);

        ShareUri(context, mimeType, title, uri);
    }

    /// <summary>
    ///     Sends a group of files via the android sharesheet.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="paths">The files to send.</param>
    public static void ShareFiles(Android.Content.Context context, string[] paths)
    {
        var   mimeType   = ResourceText.GetString(847671);
        var   title   = ResourceText.GetString(847646);
        var uris = GetPathUris(context, paths);

        ShareUris(context, mimeType, title, uris);
    }

    /// <summary>
    ///     Send a string via the android sharesheet.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="text">The string to send.</param>
    /// <param name="title">The string title.</param>
    public static void ShareText(Android.Content.Context context, string text, string title)
    {
        // Create the text message with a string
        var sendIntent = new Android.Content.Intent(ResourceText.GetString(847627));
        sendIntent.SetType(ResourceText.GetString(847092));
        sendIntent.PutExtra(ResourceText.GetString(847073), title);
        sendIntent.PutExtra(ResourceText.GetString(847051), text);

        // Create intent to show the chooser dialog
        var shareIntent = Android.Content.Intent.CreateChooser(sendIntent, ResourceText.GetString(847030));

        // A chooser is always shown, even when only one app can receive the share.
        context.StartActivity(shareIntent);
    }

    /// <summary>
    ///     Sends a file via the android sharesheet.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="mimeType">The MIME type.</param>
    /// <param name="title">The title.</param>
    /// <param name="fullPath">The full path.</param>
    public static void ShareFileAtPath(Android.Content.Context context, string mimeType, string title, string fullPath)
    {
        // The path is not copied into the cache first, so fullPath must already lie under a
        // location the provider exposes.
        var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(context, ResourceText.GetString(847008), new Java.IO.File(fullPath));

        ShareUri(context, mimeType, title, uri);
    }

    /// <summary>
    ///     Sends a file via the android sharesheet.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="mimeType">The MIME type.</param>
    /// <param name="title">The title.</param>
    /// <param name="uri">The URI.</param>
    private static void ShareUri(Android.Content.Context context, string mimeType, string title, Android.Net.Uri uri)
    {
        ShareUris(context, mimeType, title, new[] { uri });
    }

    /// <summary>
    ///     Sends multiple files via the android sharesheet.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="mimeType">The MIME type.</param>
    /// <param name="title">The title.</param>
    /// <param name="uris">The URIs.</param>
    private static void ShareUris(Android.Content.Context context, string mimeType, string title, Android.Net.Uri[] uris)
    {
        var intent = new Android.Content.Intent(ResourceText.GetString(846984));
        intent.SetType(mimeType);
        // The URIs always travel as a list extra, even for one file, so single and multiple shares
        // use the same intent shape.
        intent.PutParcelableArrayListExtra(ResourceText.GetString(846956), uris);
        intent.PutExtra(ResourceText.GetString(846920), title);
        // Receivers can read provider URIs only with this grant. SetFlags replaces any flags set
        // earlier on this intent rather than adding to them.
        intent.SetFlags(Android.Content.ActivityFlags.GrantReadUriPermission);

        var chooserIntent = Android.Content.Intent.CreateChooser(intent, ResourceText.GetString(846903));

        context.StartActivity(chooserIntent);
    }

    /// <summary>
    ///     Gets the MIME type of a group of files.
    /// </summary>
    /// <param name="items">The files.</param>
    private static string GetMimeType(System.Collections.Generic.IEnumerable<LoaderSettings> items)
    {
        // Both multi-item lookups require a non-empty sequence: with no items, Single() throws
        // InvalidOperationException. The sequence is also enumerated again by each later caller,
        // so it should be stable between passes.
        var kinds = items.Select(item => item.Source).Distinct();

        // Mixed kinds fall back to a single shared MIME type, because the share intent carries
        // only one type for all attached URIs.
        if (kinds.Count() > 1)
        {
            return ResourceText.GetString(846881);
        }

        // Exactly one distinct kind remains here, so Single() cannot find more than one; the
        // per-kind mapping decides the type.
        return GetMimeType(kinds.Single());
    }

    /// <summary>
    ///     Gets the MIME type of a file.
    /// </summary>
    /// <param name="item">The file.</param>
    private static string GetMimeType(LoaderSettings item)
    {
        return GetMimeType(item.Source);
    }

    /// <summary>
    ///     Gets the MIME type of a file type.
    /// </summary>
    /// <param name="kind">The file type.</param>
    private static string GetMimeType(ProcessingStep kind)
    {
        switch (kind)
        {
            case ProcessingStep.Step0:
                return ResourceText.GetString(846856);
            case ProcessingStep.Step1:
                return ResourceText.GetString(846851);
            case ProcessingStep.Step2:
                return ResourceText.GetString(847357);
            // Step4 and Step5 share one MIME type, although GetTitle gives each of them its own
            // title.
            case ProcessingStep.Step4:
            case ProcessingStep.Step5:
                return ResourceText.GetString(847350);
            // Step3 and any other kind have no MIME type, so they throw here rather than sharing
            // with a wrong type.
            default: throw new Exception(ResourceText.GetString(847313));
        }
    }

    /// <summary>
    ///     Gets the title of a group of files.
    /// </summary>
    /// <param name="items">The files.</param>
    private static string GetTitle(System.Collections.Generic.IEnumerable<LoaderSettings> items)
    {
        var kinds = items.Select(item => item.Source).Distinct();

        // Mixed kinds get a generic title, matching the generic MIME type chosen in GetMimeType.
        if (kinds.Count() > 1)
        {
            return ResourceText.GetString(847300);
        }

        var kind = kinds.Single();

        switch (kind)
        {
            case ProcessingStep.Step0:
                return ResourceText.GetString(847290);
            case ProcessingStep.Step1:
                return ResourceText.GetString(847284);
            case ProcessingStep.Step2:
                return ResourceText.GetString(847256);
            case ProcessingStep.Step4:
                return ResourceText.GetString(847255);
            case ProcessingStep.Step5:
                return ResourceText.GetString(847233);
            default: throw new Exception(ResourceText.GetString(847216));
        }
    }

    /// <summary>
    ///     Gets the title of a file.
    /// </summary>
    /// <param name="item">The file.</param>
    private static string GetTitle(LoaderSettings item)
    {
        switch (item.Source)
        {
            case ProcessingStep.Step0:
                return ResourceText.GetString(847207);
            case ProcessingStep.Step1:
                return ResourceText.GetString(847198);
            case ProcessingStep.Step2:
                return ResourceText.GetString(847170);
            case ProcessingStep.Step4:
                return ResourceText.GetString(847166);
            case ProcessingStep.Step5:
                return ResourceText.GetString(847145);
            default: throw new Exception(ResourceText.GetString(847129));
        }
    }

    /// <summary>
    ///     Gets all URIs of a group of files.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="items">The files.</param>
    private static Android.Net.Uri[] GetItemUris(Android.Content.Context context, System.Collections.Generic.IEnumerable<LoaderSettings> items)
    {
        // Each item is written into the cache while the array is built, so a failure part way
        // through leaves the earlier copies in the cache.
        return items.Select(item => GetItemUri(context, item)).ToArray();
    }

    /// <summary>
    ///     Copies a file to the cache.
    /// </summary>
    /// <param name="item">The file.</param>
    private static string SaveFileToCache(LoaderSettings item)
    {
        // The cache file name is derived from the item. Two items that produce the same name
        // overwrite each other, and the last one written wins.
        var fileName = TuningFiles.BuildCsvLine(item);
        string cachePath;

        switch (item.Source)
        {
            case ProcessingStep.Step0:
            case ProcessingStep.Step4:
            case ProcessingStep.Step5:
                cachePath = System.IO.Path.Combine(Dispatcher.CacheDirectory, fileName);
                // Overwrite is enabled so sharing the same item again replaces the earlier cached
                // copy instead of failing because the file exists.
                System.IO.File.Copy(item.Name, cachePath, true);
                break;
            // Only Step0, Step4 and Step5 are backed by an existing file on disk. Step1 and Step2
            // content is generated by the other save methods.
            default: throw new Exception(ResourceText.GetString(847116));
        }

        return cachePath;
    }

    /// <summary>
    ///     Saves the binary content of a file to the cache.
    /// </summary>
    /// <param name="item">The file.</param>
    private static string SaveBytesToCache(LoaderSettings item)
    {
        var content  = TuningFiles.BuildPerfPayload(item);
        var fileName = TuningFiles.BuildCsvLine(item);
        var cachePath = System.IO.Path.Combine(Dispatcher.CacheDirectory, fileName);

        // WriteAllBytes creates the file or overwrites it completely, so no stale bytes remain
        // from an earlier, longer share.
        System.IO.File.WriteAllBytes(cachePath, content);

        return cachePath;
    }

    /// <summary>
    ///     Saves the text content of a file to the cache.
    /// </summary>
    /// <param name="item">The file.</param>
    private static string SaveTextToCache(LoaderSettings item)
    {
        var text   = TuningFiles.BuildDtcReport(item);
        var fileName = TuningFiles.BuildCsvLine(item);
        var cachePath = System.IO.Path.Combine(Dispatcher.CacheDirectory, fileName);
        // WriteAllText uses UTF-8 without a byte order mark.
        System.IO.File.WriteAllText(cachePath, text);

        return cachePath;
    }

    /// <summary>
    ///     Get the URI of a file.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="item">The file.</param>
    private static Android.Net.Uri GetItemUri(Android.Content.Context context, LoaderSettings item)
    {
        string cachePath;

        // The kind decides how the content reaches the cache: Step0, Step4 and Step5 copy an
        // existing file, Step1 writes a generated byte payload, and Step2 writes a generated text
        // report.
        switch (item.Source)
        {
            case ProcessingStep.Step0:
            case ProcessingStep.Step4:
            case ProcessingStep.Step5:
                cachePath = SaveFileToCache(item);
                break;
            case ProcessingStep.Step1:
                cachePath = SaveBytesToCache(item);
                break;
            case ProcessingStep.Step2:
                cachePath = SaveTextToCache(item);
                break;
            default: throw new Exception(ResourceText.GetString(847116));
        }

        // The file must sit under a path that the provider configuration exposes, otherwise
        // GetUriForFile throws IllegalArgumentException.
        return AndroidX.Core.Content.FileProvider.GetUriForFile(context, ResourceText.GetString(856819), new Java.IO.File(cachePath));
    }

    /// <summary>
    ///     Prepare the URI of a file.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="path">The file path.</param>
    private static Android.Net.Uri GetPathUri(Android.Content.Context context, string path)
    {
        // The cache name comes from the encoded dashboard name, not from the directory path, so
        // two paths with the same dashboard name produce the same archive file.
        var fileName = FileNames.SanitizeFileName(DashboardFileStore.LoadDashboardFile(path).Name) + ResourceText.GetString(856795);
        var cachePath = System.IO.Path.Combine(Dispatcher.CacheDirectory, fileName);
        // The whole directory is packed into one archive in the cache, so a folder is shared as a
        // single file.
        DashboardFileStore.ZipDirectory(path, cachePath);

        return AndroidX.Core.Content.FileProvider.GetUriForFile(context, ResourceText.GetString(856798), new Java.IO.File(cachePath));
    }

    /// <summary>
    ///     Gets all URIs of a set of files.
    /// </summary>
    /// <param name="context">The android context.</param>
    /// <param name="paths">The file paths.</param>
    private static Android.Net.Uri[] GetPathUris(Android.Content.Context context, System.Collections.Generic.IEnumerable<string> paths)
    {
        return paths.Select(path => GetPathUri(context, path)).ToArray();
    }
}

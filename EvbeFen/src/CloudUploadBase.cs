/*
 * Lets a controller offer a set of log entries of one kind either for cloud upload or for sharing.
 * ShowFileOptions wraps a single entry and hands it to ShowOptionsDialog, which offers a two-item
 * choice for Log and Dtcs kinds and goes straight to sharing for any other kind. PromptUpload
 * first makes sure a tuner id and an access token exist, using passcode flows that re-enter it on
 * success. It then requires every entry to have the same non-null title, which becomes the folder
 * name, and collects a comment. UploadAsync zips the entries, sends them to an endpoint chosen by
 * kind, and turns each failure type into a message or a retry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;

using EvbeFen.WebApi.EvbeFenCloud;

internal abstract class CloudUploadBase : HudViewControllerBase
{
    protected void ShowFileOptions(ValueEntry logData)
    {
        if (logData == null)
            throw new ArgumentNullException(StringTable.GetString(73004));

        var logDatas = new[] {logData};

        ShowOptionsDialog(logDatas);
    }

    protected void ShowOptionsDialog(ValueEntry[] logDatas)
    {
        if (logDatas == null)
            throw new ArgumentNullException(StringTable.GetString(73042));

        // Entries with mixed sources are rejected before the empty check. An empty array passes
        // here because the distinct count is 0, then returns silently below.
        if (logDatas.Select(logData => logData.Source).Distinct().Count() > 1)
            throw new ArgumentException(StringTable.GetString(73036), StringTable.GetString(73042));

        if (logDatas.Length == 0)
            return;

        // All entries share one source after the check above, so the first entry decides the kind.
        var kind = logDatas[0].Source;
        if (kind == FileKind.Log || kind == FileKind.Dtcs)
        {
            var tunerName = SettingsManager.Instance.Settings.Tuner.Name;
            var tunerNameStr = StringTable.GetString(73171) + (tunerName ?? StringTable.GetString(72709));

            new AlertDialog.Builder(Activity)
                .SetTitle(StringTable.GetString(72761))
                .SetItems(new[] {tunerNameStr, StringTable.GetString(72812)}, (_, e) =>
                {
                    // Which is the index into the items array: 0 is the tuner-name line (upload)
                    // and 1 is the second item (share).
                    switch (e.Which)
                    {
                        case 0:
                            PromptUpload(logDatas);
                            break;
                        case 1:
                            ShareFiles(logDatas);
                            break;
                    }
                })
                .Create()
                .Show();
        }
        else
        {
            ShareFiles(logDatas);
        }
    }

    private void PromptUpload(ValueEntry[] logDatas)
    {
        // A tuner id of -1 sends the user through the passcode alert. On success the whole method
        // runs again from the top, so the token check below is still applied before any upload.
        if (SettingsManager.Instance.Settings.Tuner.Id == -1)
        {
            PasscodeFlow.ShowPasscodeAlertWithCallback(this, ok =>
            {
                if (ok)
                    PromptUpload(logDatas);
            });
            return;
        }

        if (SettingsManager.Instance.Settings.Account.AccessToken == null)
        {
            PasscodeFlow.ShowPasscodeChoiceDialog(this, ok =>
            {
                if (ok)
                    PromptUpload(logDatas);
            });
            return;
        }

        var fileEntries = logDatas.Select(logData => new FileEntry(logData, LogFiles.ReadFileTitle(logData))).ToArray();

        // If any entry's title cannot be read, nothing is uploaded. The message differs for a
        // single entry and for several entries.
        if (fileEntries.Any(_ => _.DisplayName == null))
        {
            if (fileEntries.Length == 1)
                ShowMessage(StringTable.GetString(72921));
            else
                ShowMessage(StringTable.GetString(66346));

            return;
        }

        // Titles must all match because the one shared title is used as the folder name, and
        // UploadArchiveAsync passes it on as its vin argument.
        if (fileEntries.Select(_ => _.DisplayName).Distinct().Count() > 1)
        {
            ShowMessage(StringTable.GetString(66421));
            return;
        }

        var folderName = fileEntries[0].DisplayName;

        var comments = new EditText(Activity) {InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine};
        ((TextView) comments).SetMinLines(5);
        var alertDialogBuilder = new AlertDialog.Builder(Activity);
        var uploadDialog = alertDialogBuilder
            .SetMessage(StringTable.GetString(66432))
            .SetCancelable(false)
            .SetView(comments)
            .SetPositiveButton(StringTable.GetString(66559), delegate
            {
                // Fire-and-forget is acceptable here because UploadAsync catches every exception
                // itself and reports it to the user.
                TaskExtensions.Forget(UploadAsync(logDatas, folderName, ((TextView) comments).Text));
            }).SetNegativeButton(StringTable.GetString(66233), delegate { })
            .Create();

        uploadDialog.Show();
        // The button can only be fetched after Show, and it stays disabled until the comment is
        // long enough.
        uploadDialog.GetButton((int) DialogButtonType.Positive).Enabled = false;

        ((TextView) comments).AfterTextChanged += delegate
        {
            // The text is trimmed before it is measured, so "  abc  " counts as 3 characters and
            // keeps the button disabled, while "abcde" enables it.
            var isCommentsLargeEnough = comments.Text.Trim().Length >= 5;
            uploadDialog.GetButton((int) DialogButtonType.Positive).Enabled = isCommentsLargeEnough;
        };
    }

    private async Task UploadAsync(ValueEntry[] logDatas, string folderName, string comments)
    {
        try
        {
            var request = new ApiClient3 {Token = SettingsManager.Instance.Settings.Account.AccessToken};
            var tunerId = SettingsManager.Instance.Settings.Tuner.Id;

            ShowLoadingWithMessage(StringTable.GetString(65808) + SizeFormatter.FormatCount(StringTable.GetString(65829), logDatas.Length) + StringTable.GetString(65970));

            await UploadArchiveAsync(request, tunerId, folderName, comments, logDatas);

            ShowSuccess(SizeFormatter.FormatCount(StringTable.GetString(65549), logDatas.Length) + StringTable.GetString(65631));
        }
        catch (Exception ex)
        {
            // ApiServerException does not show a message. It pushes the passcode screen and, if
            // that succeeds, retries with the same entries, folder and comment.
            if (ex is WebException)
                ShowMessage(StringTable.GetString(65655));
            else if (ex is UnknownVinException)
                ShowMessage(StringTable.GetString(65728) + SizeFormatter.FormatCount(StringTable.GetString(65829), logDatas.Length) + StringTable.GetString(67441));
            else if (ex is ApiServerException)
                PasscodeFlow.PushPasscodeScreen(this, ok =>
                {
                    if (ok)
                        TaskExtensions.Forget(UploadAsync(logDatas, folderName, comments));
                });
            else if (ex is ApiException || ex is TableFormatException)
                ShowMessage(ex.Message);
            else
            {
                ShowMessage(StringTable.GetString(67189));
                Diagnostics2.ReportException(ex);
            }

            Trace.TraceError(StringTable.GetString(67298) + ex.Message);

            // The HUD is hidden only on failure. On success, ShowSuccess takes the place of the
            // loading display.
            HideHud();
        }
    }

    private async Task UploadArchiveAsync(ApiClient3 request, int tunerId, string vin, string notes, ValueEntry[] logDatas)
    {
        string tempFile = null;
        var kind = logDatas[0].Source;

        // The archive is built off the UI thread. If this step throws, the try below is never
        // entered, so no delete is attempted on a null path.
        await Task.Run(() => { tempFile = LogFiles.CreateZipArchive(logDatas); });

        try
        {
            switch (kind)
            {
                case FileKind.Log:
                    await request.SendMessageAsync(tempFile, tunerId, notes, vin, default(CancellationToken));
                    break;
                case FileKind.Dtcs:
                    await request.ImportBatchAsync(tempFile, tunerId, notes, vin, default(CancellationToken));
                    break;
                default:
                    // Only Log and Dtcs can reach here in practice, because ShowOptionsDialog
                    // routes every other kind straight to sharing.
                    throw new Exception(StringTable.GetString(67057));
            }
        }
        finally
        {
            // The temporary zip is removed whether the send succeeded or threw.
            File.Delete(tempFile);
        }
    }

    private void ShareFiles(ValueEntry[] logDatas)
    {
        ReportSharer.ShareReports(Activity, logDatas);
    }

    /// <summary>
    /// Pairs a log entry with the title read for it, so the title checks in PromptUpload can run on
    /// the whole set.
    /// </summary>
    private class FileEntry
    {
        public ValueEntry SourceFile { get; }

        public string DisplayName { get; }

        public FileEntry(ValueEntry sourceFile, string displayName)
        {
            SourceFile = sourceFile;
            DisplayName = displayName;
        }
    }
}

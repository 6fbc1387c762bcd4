/*
 * Lets an activity host either share loader settings files through a share helper or upload them
 * to a cloud account, packed into one archive, as a tune or log file. FlashFile and FlashFiles are
 * the entry points. For files whose source is the default step or Step2 they offer a choice
 * dialog. ShowUploadDialog checks the tuner, the login and the file descriptions and asks for a
 * comment, and UploadFlashFile builds the archive, picks the upload call by source and deletes the
 * archive. When the cloud rejects the token, the pending arguments are kept in the preview fields,
 * a login activity is started, and OnActivityResult resumes the upload when that login returns Ok.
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

internal abstract class FileSharingHostBase<T> : ActivityHostBase<T> where T : PresenterActivity
{
    /// <summary>
    /// Request code given to StartActivityOnce for the login screen, so OnActivityResult can tell
    /// that result apart from others.
    /// </summary>
    private const int RequestUploadFlashFile = 10000;
    /// <summary>
    /// These three fields hold a pending upload between the login screen and OnActivityResult;
    /// they are set only when the cloud call throws UnauthorizedException.
    /// </summary>
    private string namePreview;
    private LoaderSettings[] flashFilesPreview;
    private string commentPreview;

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        switch (requestCode)
        {
            case RequestUploadFlashFile:
                {
                    if (resultCode == Result.Ok)
                    {
                        // The saved values are passed as arguments when the call starts, so
                        // clearing the fields right after is safe and keeps a later Ok from
                        // sending them again.
                        TaskExtensions.Forget(this.UploadFlashFile(this.flashFilesPreview, this.namePreview, this.commentPreview));
                        this.namePreview = null;
                        this.flashFilesPreview = null;
                        this.commentPreview = null;
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// Wraps the single file in a one-element array so it goes through the same checks as
    /// FlashFiles.
    /// </summary>
    protected void FlashFile(LoaderSettings flashFile)
    {
        if (flashFile == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(875431));
        }

        LoaderSettings[] flashFiles = new[] { flashFile };
        this.FlashFiles(flashFiles);
    }

    protected void FlashFiles(LoaderSettings[] flashFiles)
    {
        if (flashFiles == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(875418));
        }

        // All files must share one Source, because the share-or-upload choice and the upload call
        // are both taken from the first file. An empty array has zero distinct sources, so it
        // passes here and returns below.
        if (flashFiles.Select(f => f.Source).Distinct().Count() > 1)
        {
            throw new ArgumentException(ResourceText.GetString(875408), ResourceText.GetString(875418));
        }

        if (flashFiles.Length == 0)
        {
            return;
        }

        var source = flashFiles[0].Source;
        // Only the default step and Step2 can be uploaded; any other source goes straight to
        // sharing with no dialog.
        if (source != default(ProcessingStep) && source != ProcessingStep.Step2)
        {
            this.ShareFlashFiles(flashFiles);
            return;
        }

        var tunerName = LoggingPreferencesManager.Instance.Settings.Tuner.Name;
        // Appends the tuner name to the upload item's title, or fallback text when the tuner has
        // no name.
        var title = ResourceText.GetString(875381) + (tunerName ?? ResourceText.GetString(875372));
        new AlertDialog.Builder(this.Activity)
            .SetTitle(ResourceText.GetString(875362))
            .SetItems(
                new[] { title, ResourceText.GetString(875359) },
                (s, e) =>
                {
                    // e.Which is the index into the items array: 0 is the upload item, 1 the share
                    // item.
                    if (e.Which == 0)
                    {
                        this.ShowUploadDialog(flashFiles);
                        return;
                    }

                    if (e.Which == 1)
                    {
                        this.ShareFlashFiles(flashFiles);
                    }
                })
            .Create().Show();
    }

    private void ShowUploadDialog(LoaderSettings[] flashFiles)
    {
        var settings = LoggingPreferencesManager.Instance.Settings;
        // A tuner id of -1 is treated as no tuner, so the no-tuner dialog is shown.
        if (settings.Tuner.Id == -1)
        {
            DialogHelper.ShowNoTunerDialog(this.Activity);
            return;
        }

        if (settings.Account.AccessToken == null)
        {
            DialogHelper.ShowNotLoggedInDialog(this.Activity);
            return;
        }

        // Pairs each file with the description read from it. If any description is null the upload
        // stops, with a different message for one file than for several.
        var entries = flashFiles.Select(f => new FileEntry(f, TuningFiles.ReadDescription(f))).ToArray();
        if (entries.Any(entry => entry.DisplayName == null))
        {
            if (entries.Length == 1)
            {
                this.ShowMessage(ResourceText.GetString(875350));
                return;
            }

            this.ShowMessage(ResourceText.GetString(875299));
            return;
        }

        // One name is sent for the whole upload, so every description must match. Files described
        // "A" and "A" upload as "A", while "A" and "B" are rejected.
        if (entries.Select(entry => entry.DisplayName).Distinct().Count() > 1)
        {
            this.ShowMessage(ResourceText.GetString(874742));
            return;
        }

        var name = entries[0].DisplayName;
        var editText = new EditText(this.Activity) { InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine };
        editText.SetMinLines(5);
        var alertDialog = new AlertDialog.Builder(this.Activity)
            .SetMessage(ResourceText.GetString(874685))
            .SetCancelable(false)
            .SetView(editText)
            .SetPositiveButton(
                ResourceText.GetString(874630),
                (_, __) => TaskExtensions.Forget(this.UploadFlashFile(flashFiles, name, editText.Text)))
            .SetNegativeButton(ResourceText.GetString(874621), (_, __) => { })
            .Create();

        alertDialog.Show();
        // The positive button can only be fetched once the dialog is shown, so it is disabled
        // after Show. Because the dialog cannot be cancelled, it closes only through its buttons.
        alertDialog.GetButton((int)DialogButtonType.Positive).Enabled = false;
        editText.AfterTextChanged += (_, __) =>
        {
            // A comment must have at least 5 characters after trimming; "  abc  " trims to 3 and
            // leaves the button disabled.
            var valid = editText.Text.Trim().Length >= 5;
            alertDialog.GetButton((int)DialogButtonType.Positive).Enabled = valid;
        };
    }

    private async Task UploadFlashFile(LoaderSettings[] flashFiles, string name, string comment)
    {
        try
        {
            // The token and tuner id are read on each call, so a retry after login uses the new
            // token.
            var cloudClient = new CloudApiClient { AuthToken = LoggingPreferencesManager.Instance.Settings.Account.AccessToken };
            var tunerId = LoggingPreferencesManager.Instance.Settings.Tuner.Id;
            this.Activity.ShowProgress(
                string.Concat(
                    ResourceText.GetString(874605),
                    SizeFormatter.Format(ResourceText.GetString(874596), flashFiles.Length),
                    ResourceText.GetString(874587)),
                -1);

            await this.UploadFlashFile(cloudClient, tunerId, name, comment, flashFiles);
            this.Activity.ShowSuccessMessage(
                SizeFormatter.Format(ResourceText.GetString(874591), flashFiles.Length) + ResourceText.GetString(874578));
        }
        catch (Exception ex)
        {
            // Each exception type gets its own message. Only the last branch reports to
            // diagnostics. The unauthorized branch saves the upload and opens the login screen
            // instead of showing a message.
            if (ex is WebException)
            {
                this.ShowMessage(ResourceText.GetString(874571));
            }
            else if (ex is StringRequest)
            {
                this.ShowMessage(
                    string.Concat(
                        ResourceText.GetString(874500),
                        SizeFormatter.Format(ResourceText.GetString(874596), flashFiles.Length),
                        ResourceText.GetString(874984)));
            }
            else if (ex is UnauthorizedException)
            {
                this.namePreview = name;
                this.flashFilesPreview = flashFiles;
                this.commentPreview = comment;
                var intent = new Intent(this.Activity, typeof(LoginActivity));
                intent.PutExtra(ResourceText.GetString(874902), true);
                this.Activity.StartActivityOnce(intent, RequestUploadFlashFile);
            }
            else if (ex is ApiException)
            {
                this.ShowMessage(ex.Message);
            }
            else
            {
                this.ShowMessage(ResourceText.GetString(874884));
                Diagnostics2.ReportException(ex, null);
            }

            // Runs for every exception, the unauthorized path included, so the progress indicator
            // is hidden before the login screen or the message appears.
            Trace.TraceError(ResourceText.GetString(874851) + ex.Message);
            this.Activity.HideProgress();
        }
    }

    private async Task UploadFlashFile(CloudApiClient cloudClient, int tunerId, string name,
        string comment, LoaderSettings[] flashFiles)
    {
        string archivePath = null;
        var source = flashFiles[0].Source;
        // The archive is built on a thread-pool thread so the UI is not blocked. The path is
        // assigned inside the lambda and read only after the await.
        await Task.Run(() => { archivePath = TuningFiles.CreateArchive(flashFiles); });
        // The try starts after the archive exists, so the finally deletes it after every attempt:
        // success, a failed upload, or an unknown source.
        try
        {
            if (source == default(ProcessingStep))
            {
                await cloudClient.UploadTuneFile(tunerId, name, archivePath, comment, default(CancellationToken));
            }
            else if (source == ProcessingStep.Step2)
            {
                await cloudClient.UploadLogFile(tunerId, name, archivePath, comment, default(CancellationToken));
            }
            else
            {
                // Any other source is refused after the archive is built; the finally still
                // deletes the archive.
                throw new Exception(ResourceText.GetString(874829));
            }
        }
        finally
        {
            File.Delete(archivePath);
        }
    }

    private void ShareFlashFiles(LoaderSettings[] flashFiles)
    {
        // Sharing passes the files themselves, with no archive.
        FileShareHelper.ShareItems(this.Activity, flashFiles);
    }

    private void ShowMessage(string message)
    {
        // A single-button alert with a fixed title; the button does nothing but close it.
        new AlertDialog.Builder(this.Activity).SetTitle(ResourceText.GetString(874610)).SetMessage(message)
            .SetNeutralButton(ResourceText.GetString(874600), (_, __) =>
            {})
            .Create().Show();
    }

    /// <summary>
    /// Holds a file together with the description read from it, which is null when none could be
    /// read.
    /// </summary>
    private class FileEntry
    {
        private readonly LoaderSettings file;
        private readonly string displayName;

        public FileEntry(LoaderSettings file, string displayName)
        {
            this.file = file;
            this.displayName = displayName;
        }

        public LoaderSettings File
        {
            get { return this.file; }
        }

        public string DisplayName
        {
            get { return this.displayName; }
        }
    }
}

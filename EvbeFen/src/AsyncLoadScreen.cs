/*
 * Runs a file sync in the background when an access token exists. While it runs, the name of each
 * reported item appears in the status panel. Afterwards it restores the list view and invokes the
 * caller's callback. Without a token it shows a warning subtitle and calls back at once. The
 * cancellation source doubles as the loading flag: it is set when a sync starts, cleared in the
 * finally block and cancelled by DeInit. An ApiServerException opens the passcode screen and
 * retries the sync on success.
 */
using Android.OS;
using System.Threading;
using System;
using Android.Widget;
using System.Threading.Tasks;

internal abstract class AsyncLoadScreen : ScreenBase
{
    private const int WarningTextColorAttribute = 2130903297;

    /// <summary>
    /// Non-null only while a sync is running; IsLoading3 reads it and DeInit cancels through it.
    /// </summary>
    private CancellationTokenSource ReadDetailsTokenSource = null;
    private FileKind selectedKind;
    private Action onCallback;

    public override void DeInit()
    {
        ReadDetailsTokenSource?.Cancel();

        base.DeInit();
    }

    protected bool IsLoading3 => ReadDetailsTokenSource != null;

    /// <summary>
    /// Stores the kind and callback, then either starts the sync fire-and-forget, so the callback
    /// runs later from its finally block, or shows a warning subtitle and calls back immediately.
    /// </summary>
    protected void EnsureAuthenticatedThen(FileKind kind, Action callback)
    {
        selectedKind = kind;
        onCallback = callback;

        if (SettingsManager.Instance.Settings.Account.AccessToken != null)
        {
            TaskExtensions.Forget(SynchronizeFilesAsync(kind, callback));
        }
        else
        {
            UpdateSubtitle(StringTable.GetString(102425), true);
            callback();
        }
    }


    private async Task SynchronizeFilesAsync(FileKind kind, Action callback)
    {
        // Created before the first await so that DeInit can cancel this run.
        ReadDetailsTokenSource = new CancellationTokenSource();
        ClearStatus();

        try
        {
            var helper = new FileSyncer(LogFiles.GetConfigDirectory(kind), LogFiles.GetDirectory(kind), SettingsManager.Instance.Settings.Account.AccessToken)
            {
                DateFormat = StringTable.GetString(102453)
            };

            // Progress<T> passes each reported item to OnProgress, which shows its name in the
            // status panel.
            await helper.SynchronizeAsync(ReadDetailsTokenSource.Token, new Progress<NameIndexPair>(OnProgress));

            UpdateSubtitle("", false);
        }
        catch (OperationCanceledException)
        {
            // nothing specific to do here...
        }
        catch (ApiServerException)
        {
            UpdateSubtitle(StringTable.GetString(102481), true);
            // A successful passcode entry starts a fresh sync with the same kind and callback. The
            // finally block still completes this attempt, so the callback fires once for it and
            // again after the retry.
            PasscodeFlow.PushPasscodeScreen(this, new Action<bool>((success) =>
            {
                if (success)
                {
                    TaskExtensions.Forget(this.SynchronizeFilesAsync(kind, callback));
                }
            }));
        }
        catch (Exception)
        {
            UpdateSubtitle(StringTable.GetString(102481), true);
        }
        finally
        {
            // Runs on every outcome, cancellation included: it hides the progress panel, clears
            // the loading flag and hands control back to the caller.
            ResetLoadingView();
            ReadDetailsTokenSource = null;
            callback();
        }
    }

    private void OnProgress(NameIndexPair progress)
    {
        ShowStatus(progress.Name);
    }

    private void UpdateSubtitle(string name, bool isWarning = false)
    {
        // Warnings use WarningTextColorAttribute and other text uses the platform secondary text
        // color, both resolved from the current theme.
        var color = ThemeResolver.ResolveColor(Theme, isWarning ? WarningTextColorAttribute : Android.Resource.Attribute.TextColorSecondary);
        var spannable = new Android.Text.SpannableString(name);
        // The span covers the whole string; an empty name gives a zero-length span.
        spannable.SetSpan(new Android.Text.Style.ForegroundColorSpan(color), 0, name.Length, default(Android.Text.SpanTypes));
        this.SubtitleFormatted = spannable;
    }
}

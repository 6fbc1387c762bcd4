/*
 * Shows prompts telling the user that something is missing and offering to open the activity that
 * sets it up; each method builds a two-button AlertDialog on the calling activity, with all its
 * text looked up through ResourceText.
 */
using Android.App;
using Android.Content;

internal static class DialogHelper
{
    public static void ShowNoTunerDialog(Activity activity)
    {
        string title = ResourceText.GetString(875047);
        string message = ResourceText.GetString(875073);

        // The negative button's empty handler does nothing beyond the dialog's own dismissal; only
        // the positive button starts TunerChooserActivity from the passed activity.
        new AlertDialog.Builder(activity)
            .SetTitle(title)
            .SetMessage(message)
            .SetPositiveButton(ResourceText.GetString(875022), (sender, e) => activity.StartActivity(typeof(TunerChooserActivity)))
            .SetNegativeButton(ResourceText.GetString(875517), (sender, e) => { })
            .Create()
            .Show();
    }

    public static void ShowNotLoggedInDialog(Activity activity)
    {
        string title = ResourceText.GetString(875506);
        string message = ResourceText.GetString(875482);

        // Same layout as the tuner prompt, but confirming opens CloudAccountActivity.
        new AlertDialog.Builder(activity)
            .SetTitle(title)
            .SetMessage(message)
            .SetPositiveButton(ResourceText.GetString(875432), (sender, e) => activity.StartActivity(typeof(CloudAccountActivity)))
            .SetNegativeButton(ResourceText.GetString(875438), (sender, e) => { })
            .Create()
            .Show();
    }
}

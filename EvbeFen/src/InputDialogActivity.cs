/*
 * Base activity for screens that collect one text or number value through a non-cancelable dialog
 * and pass it to a callback supplied by the caller. When it is launched with a certain boolean
 * intent extra set to true, it also shows an editor menu whose close item returns Result.Ok and
 * finishes the activity.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;

internal abstract class InputDialogActivity : PresenterActivity
{
    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        // The extra defaults to false, so the menu appears only when the launching intent sets it
        // explicitly.
        if (Intent.GetBooleanExtra(ResourceText.GetString(853939), false))
        {
            MenuInflater.Inflate(Resource.Menu.widget_editor_menu, menu);
        }
        return base.OnCreateOptionsMenu(menu);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        if (item.ItemId == Resource.Id.WidgetEditorClose)
        {
            // The result is set before Finish so that the caller receives Ok.
            SetResult(Result.Ok);
            Finish();
            return true;
        }
        return base.OnOptionsItemSelected(item);
    }

    protected void ShowTextInputDialog(string title, string previousText, Action<string> action)
    {
        EditText editText = new EditText(this);
        editText.InputType = Android.Text.InputTypes.ClassText;
        editText.Text = previousText ?? "";

        new AlertDialog.Builder(this)
            .SetTitle(title)
            .SetCancelable(false)
            .SetView(editText)
            .SetPositiveButton("Apply", (sender, e) =>
            {
                // A cleared field reaches the callback as null, not an empty string.
                action(editText.Text == "" ? null : editText.Text);
            })
            .SetNegativeButton("Cancel", (sender, e) =>
            {
            })
            .Show();
    }

    protected void ShowNumberInputDialog(string title, float? previousFloat, Action<float?> action)
    {
        var editText = new EditText(this);
        editText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
        // A null previous value shows an empty field.
        editText.Text = previousFloat?.ToString() ?? "";

        new AlertDialog.Builder(this)
            .SetTitle(title)
            .SetCancelable(false)
            .SetView(editText)
            .SetPositiveButton("Apply", (sender, e) =>
            {
                // Empty input sends null. Text that float.TryParse rejects, such as "-", closes
                // the dialog without calling the action at all.
                if (editText.Text == "")
                {
                    action(null);
                }
                else if (float.TryParse(editText.Text, out float number))
                {
                    action(number);
                }

            })
            .SetNegativeButton("Cancel", (sender, e) =>
            {
            })
            .Show();
    }
}

/*
 * Provides the shared base for settings pages. It binds the list, content view and button
 * container from the settings layout, pads them for system bars and cutouts, and offers text and
 * number input dialogs that report through a callback. A refresh timer starts when the page
 * appears and is cancelled when it disappears; subclasses opt in with a positive RefreshIntervalMs
 * and receive ticks in OnRefresh. The menu's done item raises ActionSelected.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

abstract class SettingsPageBase : HudViewControllerBase
{
    public event EventHandler ActionSelected;

    protected override int LayoutId => Resource.Layout.settings_page;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    protected override int OptionsMenuId
    {
        get
        {
            if (!showOptionsMenu)
            {
                // Returned while ShowOptionsMenu is false, which is the field's default.
                return -1;
            }

            return Resource.Menu.settings_page_options;
        }
    }

    [Bind(Resource.Id.content_view)]
    protected View ContentView { get; set; }

    [Bind(Resource.Id.item_list)]
    protected ListView ItemList { get; set; }

    [Bind(Resource.Id.button_container)]
    protected FrameLayout ButtonContainer { get; set; }

    /// <summary>
    /// Zero or negative makes StartRefreshTimer return without a timer; subclasses override it with
    /// a delay in milliseconds.
    /// </summary>
    protected virtual int RefreshIntervalMs => -1;

    public bool ShowOptionsMenu
    {
        get => showOptionsMenu;
        set => showOptionsMenu = value;
    }

    public DashboardColors Scheme
    {
        get => scheme;
        set => scheme = value;
    }

    public override void Init()
    {
        base.Init();

        Title = Epf.App.TextResources.TabbedDashboard_DashboardTab;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetWindowInsetsListener(ContentView, new ApplyWindowInsetsCompat(OnApplyWindowInsets));

        // Scheme is read here once, so it has to be assigned before the view loads; this class
        // does not reapply later changes.
        DashboardColors2.ApplyBackgroundColor(ButtonContainer, Scheme, CurrentTheme);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

        StartRefreshTimer();
    }

    public override void ViewDidDisappear(bool animated)
    {
        // Pairs with the start in ViewDidAppear, so ticks only arrive between appearing and
        // disappearing.
        StopRefreshTimer();

        base.ViewDidDisappear(animated);
    }

    /// <summary>
    /// Handle an options menu item being selected
    /// </summary>
    /// <param name="item"></param>
    public override bool OptionsItemSelected(IMenuItem item)
    {
        if (item.ItemId == Resource.Id.menu_done)
        {
            // Copying the event to a local keeps the null check and the call on the same delegate,
            // even if a handler is removed in between.
            var refresh = ActionSelected;

            if (refresh == null)
            {
                return true;
            }
            refresh(this, null);
            return true;
        }


        return base.OptionsItemSelected(item);
    }

    protected void ShowTextInputDialog(string title, string currentValue, Action<string> onResult)
    {
        // Textbox is embedded
        var data = new
        {
            EditText = new Android.Widget.EditText(Activity)
        };
        data.EditText.InputType = Android.Text.InputTypes.ClassText;
        data.EditText.Text = currentValue ?? "";

        // Not cancelable, so only OK or Cancel closes the dialog; Cancel never calls onResult.
        var alert = new Android.App.AlertDialog.Builder(Activity)
            .SetTitle(title)
            .SetCancelable(false)
            .SetView(data.EditText)
            .SetPositiveButton(Epf.App.TextResources.Dialog_Ok, new EventHandler<Android.Content.DialogClickEventArgs>(
            (s, eventArgs) =>
            {
                // A cleared box reports null, so callers never receive an empty string.
                if (data.EditText.Text == "")
                {
                    // No input, cancel
                    onResult(null);
                    return;
                }

                onResult(data.EditText.Text);
            }))
            .SetNegativeButton(Epf.App.TextResources.Dialog_Cancel, new EventHandler<Android.Content.DialogClickEventArgs>((s, eventArgs) => { }))
            .Show();
    }

    protected void ShowNumberInputDialog(string title, float? currentValue, Action<float?> onResult)
    {
        // Textbox is embedded
        var data = new
        {
            EditText = new Android.Widget.EditText(Activity)
        };
        data.EditText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
        if (currentValue != null)
        {
            // ToString and float.TryParse both use the current culture, so a prefilled value such
            // as 2.5 parses back with the same decimal separator.
            data.EditText.Text = currentValue.Value.ToString();
        }

        var alert = new Android.App.AlertDialog.Builder(Activity)
            .SetTitle(title)
            .SetCancelable(false)
            .SetView(data.EditText)
            .SetPositiveButton(Epf.App.TextResources.Dialog_Ok, new EventHandler<Android.Content.DialogClickEventArgs>(
            (s, eventArgs) =>
            {
                if (data.EditText.Text == "")
                {
                    // No input, cancel
                    onResult(null);
                    return;
                }

                float value;
                // Text that does not parse, such as a lone "-", which the signed input allows,
                // closes the dialog without calling onResult.
                if (float.TryParse(data.EditText.Text, out value))
                {
                    onResult(value);
                }
            }))
            .SetNegativeButton(Epf.App.TextResources.Dialog_Cancel, new EventHandler<Android.Content.DialogClickEventArgs>((s, eventArgs) => { }))
            .Show();
    }

    protected void StartRefreshTimer()
    {
        // An existing timer is kept, so repeated appearances don't stack timers; a tick does not
        // clear the field, so only StopRefreshTimer allows a new one.
        if (refreshTimer != null)
        {
            return;
        }

        var delay = RefreshIntervalMs;
        if (delay <= 0)
        {
            return;
        }

        // For example, the 1500 from ColorSettingsPage schedules OnRefreshTimerTick 1.5 seconds
        // after the page appears.
        refreshTimer = DelayedTask.CreateOnce(TimeSpan.FromMilliseconds(delay), OnRefreshTimerTick);
    }

    protected void StopRefreshTimer()
    {
        if (refreshTimer == null)
        {
            return;
        }
        refreshTimer.Cancel();
        // Clearing the field lets the next StartRefreshTimer create a fresh task.
        refreshTimer = null;
    }

    protected virtual void OnRefresh()
    {
    }

    // -- Fields (Private) --

    private DelayedTask refreshTimer;

    private bool showOptionsMenu;

    private DashboardColors scheme;

    /// <summary>
    /// Hook system window insets to make sure the view isnt display behind android stuffs
    /// </summary>
    /// <param name="view"></param>
    /// <param name="insets"></param>
    /// <returns></returns>
    private WindowInsetsCompat OnApplyWindowInsets(View view, WindowInsetsCompat insets)
    {
        // wider filter for android versions that support cutouts
        var typeMask = WindowInsetsCompat.Type.SystemBars() | WindowInsetsCompat.Type.DisplayCutout();
        Insets navBarInsets = insets.GetInsets(typeMask);
        // The bottom inset pads the list, and the left and right insets pad the content view; the
        // top padding is always set to zero here.
        ItemList.SetPadding(0, 0, 0, navBarInsets.Bottom);
        ContentView.SetPadding(navBarInsets.Left, 0, navBarInsets.Right, 0);
        // Returning Consumed stops the insets from being dispatched further to child views.
        return WindowInsetsCompat.Consumed;
    }

    private void OnRefreshTimerTick(DelayedTask timer)
    {
        // Forwards the tick to the subclass hook; the base OnRefresh does nothing.
        OnRefresh();
    }
}

/*
 * Shows a menu that lets the user either pick a tuner or skip that step. Choosing to pick pushes a
 * tuner list. When that list reports a selection, the whole navigation stack is replaced with a
 * single WelcomeScreen. Skipping clears and saves the stored tuner setting, then pushes a
 * WelcomeScreen on top of this menu. The click handlers are attached in ViewDidLoad, which uses
 * the bound button properties.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using System;

class MenuController : NavigationActivity
{
    private View contentView;
    private Button selectTunerButton;
    private Button skipTunerButton;

    protected override int LayoutId
    {
        get
        {
            return Resource.Layout.tuner_menu;
        }
    }

    protected override int ToolbarId
    {
        get
        {
            return Resource.Id.screen_toolbar;
        }
    }

    [Bind(Resource.Id.content_view)]
    private View ContentView
    {
        get { return contentView; }
        set { contentView = value; }
    }

    [Bind(Resource.Id.select_tuner_button)]
    private Button SelectTunerButton
    {
        get { return selectTunerButton; }
        set { selectTunerButton = value; }
    }

    [Bind(Resource.Id.skip_button)]
    private Button SkipTunerButton
    {
        get { return skipTunerButton; }
        set { skipTunerButton = value; }
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // The bound views must already be set here, because the padding call and both
        // subscriptions dereference them.
        InsetsExtensions.SetInsetsPadding(ContentView, ViewFlags.Focusable | ViewFlags.Clickable | ViewFlags.Selectable);
        SelectTunerButton.Click += OnSelectTunerClick;
        SkipTunerButton.Click += OnSkipTunerClick;
    }

    private void OnSelectTunerClick(object sender, System.EventArgs args)
    {
        // Each click builds a new list controller and subscribes OnTunerSelected to it, so a
        // selection in any list opened from here leads to the welcome screen.
        TunerListController tunerListController = new TunerListController { IsTitleHidden = true };
        tunerListController.TunerSelected += OnTunerSelected;
        NavigationController.PushViewController(tunerListController, true);
    }

    private void OnTunerSelected(object sender, System.EventArgs args)
    {
        ViewController[] viewControllers = new ViewController[]
        {
                    new WelcomeScreen()
        };
        // The stack ends up holding only the welcome screen, so back navigation cannot return to
        // the tuner list or to this menu.
        NavigationController.SetViewControllers(viewControllers, true);
    }

    private void OnSkipTunerClick(Object sender, System.EventArgs args)
    {
        // The tuner entry is cleared and the settings are saved before the welcome screen is
        // shown.
        SettingsManager.Instance.Settings.Tuner.Clear();
        SettingsManager.Instance.Settings.Save();
        WelcomeScreen mainViewController = new WelcomeScreen();
        // Unlike OnTunerSelected, this pushes the welcome screen, so this menu stays underneath
        // and back navigation returns here.
        NavigationController.PushViewController(mainViewController, true);
    }
}

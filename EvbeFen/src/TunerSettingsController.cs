/*
 * Shows the current tuner's contact details or, when none is set, a button to choose one.
 * UpdateView reads the shared SettingsManager settings to decide which controls are visible and to
 * build the list. Tapping a list item starts an email, phone or web intent. Choosing a tuner
 * pushes a TunerListController and waits for its TunerSelected event. Choosing or removing a tuner
 * applies the change to the ApplicationHost and then recreates the activity.
 */
using System;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

using DrareTo;

using Intent = Android.Content.Intent;
using Uri = Android.Net.Uri;

class TunerSettingsController : HudViewControllerBase
{
    protected override int LayoutId
        => Resource.Layout.tuner_settings_screen;

    protected override int ToolbarId
        => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    View noTunerActionsView { get; set; }

    [Bind(Resource.Id.item_list)]
    ListView list { get; set; }

    [Bind(Resource.Id.choose_tuner_button)]
    Button selectTunerButton { get; set; }

    [Bind(Resource.Id.remove_tuner_button)]
    Button removeTunerButton { get; set; }

    QuickListItem[] items;

    /// <summary>
    /// An Id of -1 marks "no tuner"; any other value counts as a configured tuner.
    /// </summary>
    bool HasTuner
        => SettingsManager.Instance.Settings.Tuner.Id != -1;

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(111703);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(noTunerActionsView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        // The view state is set before the handlers are attached, so the list and buttons start
        // out matching the stored settings.
        UpdateView();

        list.ItemClick              += List_ItemClick;
        selectTunerButton.Click     += OnSelectTunerClicked;
        removeTunerButton.Click     += OnRemoveTunerClicked;
    }

    private void UpdateView()
    {
        var hasTuner = HasTuner;

        // items is only filled on this branch, and the list is hidden otherwise, so clicks only
        // reach List_ItemClick while items is set.
        if (hasTuner)
        {
            var tunerSettings = SettingsManager.Instance.Settings.Tuner;
            items = new QuickListItem[]
            {
                new QuickListNameValue(StringTable.GetString(111697), tunerSettings.Name, StringTable.GetString(111697)),
                new QuickListNameValue(StringTable.GetString(111747), tunerSettings.Email, StringTable.GetString(111747)),
                new QuickListNameValue(StringTable.GetString(111858), tunerSettings.Phone, StringTable.GetString(111858)),
                new QuickListNameValue(StringTable.GetString(113487), tunerSettings.Website, StringTable.GetString(113487))
            };

            list.Adapter = new QuickListAdapter(Activity, items);

            list.Visibility = ViewStates.Visible;
        }
        else
        {
            list.Visibility = ViewStates.Gone;
        }

        // The two buttons are always in opposite states: select shows only without a tuner, and
        // remove shows only with one.
        selectTunerButton.Visibility = hasTuner ? ViewStates.Gone : ViewStates.Visible;
        removeTunerButton.Visibility = hasTuner ? ViewStates.Visible : ViewStates.Gone;
    }

    void List_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // Each tag is compared with the same string-table entry passed as the last argument when
        // the item was built in UpdateView. A tag matching none of the three, such as the name
        // row's, does nothing.
        var tag = (string)items[e.Position].Tag;

        if (tag == StringTable.GetString(111747))
        {
            EmailTuner();
        }
        else if (tag == StringTable.GetString(111858))
        {
            CallTuner();
        }
        else if (tag == StringTable.GetString(113487))
        {
            NavigateToWebsite();
        }
    }

    void OnSelectTunerClicked(object sender, EventArgs eventArgs)
    {
        var tunerListController = new TunerListController();

        // The handler is attached before the push so the selection event cannot be missed.
        tunerListController.TunerSelected += OnTunerSelected;

        NavigationController.PushViewController(tunerListController, true);
    }

    private void OnTunerSelected(object sender, EventArgs eventArgs)
    {
        // The sender is the controller that raised the event, and its Activity is used to reach
        // the application.
        var context = (ViewController)sender;

        ((ApplicationHost)context.Activity.Application).ApplyTuner(SettingsManager.Instance.Tuner);

        // RecreateActivity is passed to the pop so the activity is rebuilt once this screen is
        // back on top.
        NavigationController.PopToViewController(this, true, RecreateActivity);
    }

    void OnRemoveTunerClicked(object sender, EventArgs eventArgs)
    {
        // The stored tuner is cleared first, so ApplyTuner receives the updated value.
        SettingsManager.Instance.UpdateTunerInfo(null);

        ((ApplicationHost)Activity.Application).ApplyTuner(SettingsManager.Instance.Tuner);

        Activity.Recreate();
    }

    void CallTuner()
    {
        var tuner = SettingsManager.Instance.Settings.Tuner;
        // A blank value returns early without starting any activity, and the same holds in
        // EmailTuner and NavigateToWebsite.
        if (string.IsNullOrWhiteSpace(tuner.PhoneUrl))
        {
            return;
        }

        var intent = new Intent(StringTable.GetString(113214), Uri.Parse(tuner.PhoneUrl));

        StartIntent(intent);
    }

    void EmailTuner()
    {
        var tuner = SettingsManager.Instance.Settings.Tuner;
        if (string.IsNullOrWhiteSpace(tuner.Email))
        {
            return;
        }

        // The URI has an empty scheme-specific part, and the recipient is passed only through the
        // extra below.
        var intent = new Intent(StringTable.GetString(113245),
            Uri.FromParts(StringTable.GetString(112696), "", null));

        // Put the email address in an array and place it in the "extra" field of the email intent
        intent.PutExtra(StringTable.GetString(114504), new [] { tuner.Name + StringTable.GetString(114541) + tuner.Email + StringTable.GetString(114538) });

        StartIntent(intent);
    }

    void NavigateToWebsite()
    {
        var tuner = SettingsManager.Instance.Settings.Tuner;
        if (string.IsNullOrWhiteSpace(tuner.Website))
        {
            return;
        }

        var intent = new Intent(StringTable.GetString(114585),
            Uri.Parse(tuner.Website));

        StartIntent(intent);
    }

    void StartIntent(Intent intent)
    {
        // If no installed app can handle the intent, a warning naming the intent is logged instead
        // of crashing. Other exceptions still propagate.
        try
        {
            StartActivity(intent);
        }
        catch (global::Android.Content.ActivityNotFoundException)
        {
            System.Diagnostics.Trace.TraceWarning(string.Format(StringTable.GetString(114673), intent));
        }
    }

    void RecreateActivity()
    {
        Activity.Recreate();
    }
}

/*
 * Shows a one-row list holding a single integer flag read from the current session. When the
 * screen is pushed, ViewWillAppear starts RefreshTask without awaiting it. That task awaits the
 * read, stores the row and binds it, and ViewDidLoad rebinds stored rows whenever the view is
 * rebuilt.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using EvbeFen.Android;


using Color = Android.Graphics.Color;
using EvbeFen.Android.Viewtiful;


class NameListScreen : HudViewControllerBase
{
    /// <summary>
    /// Null until the first successful refresh, so ViewDidLoad binds nothing on a first load.
    /// </summary>
    QuickListItem[] items;



    protected override int LayoutId { get { return Resource.Layout.list_screen; } }
    protected override int ToolbarId { get { return Resource.Id.screen_toolbar; } }

    [Bind(Resource.Id.item_list)]
    ListView ListView { get; set; }

    TcmAdaptationService Session { get; set; }

    protected override int OptionsMenuId { get { return Resource.Menu.status_reset_menu; } }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(109798);
        Session = (TcmAdaptationService)SettingsManager.Instance.CurrentSession;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Horizontal | ViewFlags.Vertical | ViewFlags.Selectable);
        if (items != null)
        {
            ListView.Adapter = new QuickListAdapter(Activity, items);
        }
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        // Refresh only when the screen is pushed, not when it reappears after a screen above it is
        // popped.
        if (IsMovingToParentViewController)
        {
            TaskExtensions.Forget(RefreshTask());
        }
    }

    async System.Threading.Tasks.Task RefreshTask()
    {
        try
        {
            ShowLoading();

            // If the read throws, items keeps its old value and the catch shows the exception
            // message instead.
            int flag = await Session.ReadFlagAsync();

            items = new QuickListItem[]{
                        new QuickListNameValue(StringTable.GetString(103263), flag.ToString())
        };

            ListView.Adapter = new QuickListAdapter(Activity, items);

            HideHud();
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }




}

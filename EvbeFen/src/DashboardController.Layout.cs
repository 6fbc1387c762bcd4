/*
 * Builds the dashboard screen's view tree in code, then loads, rebuilds and saves the dashboard
 * shown in it. CreateLayout stacks several views in one FrameLayout: a background image, a
 * horizontally paged scroller holding the absolute layout, a page indicator, a centered header
 * panel, an invisible overlay and two translucent toolbars. LoadDashboard must run on the UI
 * thread. It reads a dashboard by name, and then BuildItems and UpdatePages rebuild everything
 * that depends on it, so Dashboard has to be set before either runs. RenderPage and
 * GetActiveDashboardName derive dashboard file names from the current vehicle's settings and the
 * screen size.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Logging;
using DrareTo;
using System;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

internal partial class DashboardController : LocationLoggerBase<BlockWriter>, IDashboardHost
{
    /// <summary>
    /// Creates every view once and keeps them in controller fields. The order of the root.AddView
    /// calls at the end is the drawing order, so the toolbars, added last, stay above the overlay,
    /// the header panel and the pages.
    /// </summary>
    View CreateLayout()
    {
        var root = new FrameLayout(Activity);

        // The alpha of 128 out of 255 makes the bar a roughly half-transparent black, so the
        // content beneath still shows through.
        topToolbar = new Toolbar(new ContextThemeWrapper(Activity, 16974412))
        {
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Top),
            Background = new ColorDrawable(new Android.Graphics.Color(0, 0, 0, 128))
        };

        topToolbar.SetTitleTextColor(Android.Graphics.Color.White);

        bottomToolbar = new Toolbar(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Bottom),
            Background = new ColorDrawable(new Android.Graphics.Color(0, 0, 0, 128))
        };

        // All three buttons share the same style attribute and centered toolbar layout params, and
        // each one wires its own click handler.
        MenuButton = new AndroidX.AppCompat.Widget.AppCompatImageButton(Activity, null, 16843563)
        {
            LayoutParameters = new Toolbar.LayoutParams((int)GravityFlags.Center)
        };
        MenuButton.SetImageResource(Resource.Id.ButtonDisableTraction);
        MenuButton.Click += OpenWidgetPicker;

        BackButton = new AndroidX.AppCompat.Widget.AppCompatImageButton(Activity, null, 16843563)
        {
            LayoutParameters = new Toolbar.LayoutParams((int)GravityFlags.Center)
        };
        BackButton.SetImageResource(Resource.Id.LayoutMainContent);
        BackButton.Click += OnDoneClicked;

        InfoButton = new AndroidX.AppCompat.Widget.AppCompatImageButton(Activity, null, 16843563)
        {
            LayoutParameters = new Toolbar.LayoutParams((int)GravityFlags.Center)
        };
        InfoButton.SetImageResource(2131165362);
        InfoButton.Click += ShowConfirmDialog;

        // The buttons are added in this order, so the toolbar holds them as menu, back, info.
        bottomToolbar.AddView(MenuButton);
        bottomToolbar.AddView(BackButton);
        bottomToolbar.AddView(InfoButton);

        BackgroundImage = new ImageView(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
        };

        BackgroundImage.SetScaleType(ImageView.ScaleType.CenterCrop);

        pageScroller = new PagedScrollView(Activity)
        {
            HorizontalScrollBarEnabled = false,
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
        };
        // Touches on the scroller go to OnPageTouch, which the paging logic relies on; the
        // horizontal scroll bar is hidden.
        pageScroller.Touch += OnPageTouch;

        DashboardLayout = new DashboardAbsoluteLayout(Activity);

        // The wrapper's width is WrapContent, so it grows to the width of DashboardLayout and lets
        // the scroller span several pages. Its height matches the screen.
        var wrapper = new FrameLayout(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
        };
        wrapper.AddView(DashboardLayout);

        pageScroller.AddView(wrapper);

        // The indicator sits at the bottom with a height of ToPixels(DefaultInterval), and 10
        // units of top and bottom padding are added below.
        pageIndicator = new PageIndicatorView(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ToPixels(DefaultInterval), GravityFlags.Bottom)
        };

        var verticalPadding = ToPixels(10);
        pageIndicator.SetPadding(0, verticalPadding, 0, verticalPadding);

        // This panel is opaque white and fills the screen with the header centered. Because it is
        // added after the pages and indicator, it hides them whenever it is visible.
        RootLayout = new FrameLayout(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            Background = new ColorDrawable(Android.Graphics.Color.White)
        };

        var header = new LinearLayout(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Center),
            Orientation = Orientation.Vertical
        };

        FrameLayout logoWrapper = new FrameLayout(Activity)
        {
            LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
        };

        HeaderIcon = new ImageView(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.WrapContent, FrameLayout.LayoutParams.WrapContent, GravityFlags.Center)
        };

        TitleText = new TextView(Activity)
        {
            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                TopMargin = ToPixels(20)
            },
            Gravity = GravityFlags.Center
        };

        int logoPadding = ToPixels(10);
        TitleText.SetPadding(logoPadding, logoPadding, logoPadding, logoPadding);

        logoWrapper.AddView(HeaderIcon);

        header.AddView(logoWrapper);
        header.AddView(TitleText);

        RootLayout.AddView(header);

        // The overlay starts invisible; UpdatePages paints it in the dashboard's alarm color.
        Overlay = new View(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            Visibility = ViewStates.Invisible
        };

        root.AddView(BackgroundImage);
        root.AddView(pageScroller);
        root.AddView(pageIndicator);
        root.AddView(RootLayout);
        root.AddView(Overlay);
        root.AddView(topToolbar);
        root.AddView(bottomToolbar);

        // Window insets for the whole tree are handled by ApplyWindowInsets.
        InsetsExtensions.SetWindowInsetsListener(root, new ApplyWindowInsetsCompat(ApplyWindowInsets));

        return root;
    }

    void ApplyLayoutParams(View view, Rect rectangle)
    {
        // The new params only take effect for views placed inside a DashboardAbsoluteLayout.
        view.LayoutParameters = new DashboardAbsoluteLayout.LayoutParams(rectangle);
    }

    /// <summary>
    /// Turns the oriented screen size into scaled units by dividing by ScaledDensity and
    /// truncating; for example, 1920x1080 pixels at a density of 2.0 becomes 960x540. With no ECU
    /// entry, an empty parameter array is passed.
    /// </summary>
    public string RenderPage(string name = null, EditMode orientation = EditMode.Landscape)
    {
        var bounds = GetOrientedScreenSize(orientation);

        var metrics = Activity.Resources.DisplayMetrics;

        var width = (int)(bounds.Width() / metrics.ScaledDensity);
        var height = (int)(bounds.Height() / metrics.ScaledDensity);

        var dconf = SettingsManager.Instance.CurrentVehicle.DisplayName;
        var ecu = SettingsManager.Instance.CurrentVehicle.EcmEntry;

        LogParam[] dpars = ecu != null ? SettingsManager.Instance.GetLogParams(ecu) : new LogParam[0];

        return BlockWriter.GetDashboardFileName(width, height, DefaultInterval, name, orientation, dconf, dpars);
    }

    void LoadDashboard(string name)
    {
        if (!Controller.IsMainThread)
        {
            // View changes below must happen on the UI thread, so calls from any other thread fail
            // fast.
            throw new InvalidOperationException("Cannot change the dashboard without being on the UI thread");
        }

        HidePanel();

        // DashboardName is set before loading because UpdateBackgroundImage and SaveDashboard
        // later read images and save under this name.
        DashboardName = name;

        Dashboard = BlockWriter.LoadDashboard(DashboardName);

        // BuildItems filters against the newly loaded Dashboard, so it must run before UpdatePages
        // rebuilds the pages.
        BuildItems();
        UpdatePages();

        // After a reload the view always returns to the first page.
        currentPage = 0;
        ScrollToPage(currentPage);

        InitializeParams();
    }

    void RefreshDashboard()
    {
        var filename = GetActiveDashboardName();

        if (filename == null)
        {
            // When no active dashboard file is resolved, the landscape default name from
            // RenderPage is used instead.
            filename = RenderPage(null, EditMode.Landscape);
        }

        LoadDashboard(filename);
    }

    void SaveDashboard()
    {
        BlockWriter.SaveDashboard(DashboardName, Dashboard);
    }

    string GetActiveDashboardName()
    {
        var code = SettingsManager.Instance.CurrentVehicle.DisplayName;

        // If the vehicle has no entry, TryGetValue leaves active null and that null is passed on
        // to ResolveDashboardFileName.
        SettingsManager.Instance.Settings.Dashboard.ActiveDashboards.TryGetValue(code, out string active);

        return BlockWriter.ResolveDashboardFileName(code, active);
    }

    void BuildItems()
    {
        var selections = SettingsManager.Instance.GetEcuLogSelections();

        // Items hold the ECU log selections that match the loaded dashboard; UnitMap is built from
        // those items together with the unit settings.
        Items = LogParamHelpers.FilterGroupsByConfig(selections, Dashboard);

        UnitMap = LogParamHelpers.BuildConversionMap(Items, SettingsManager.Instance.Settings.Units);
    }

    void UpdatePages()
    {
        // Iterating over a copy lets RemoveWidgetSlot change widgetEntries during the loop.
        foreach (var entry in widgetEntries.ToArray())
        {
            RemoveWidgetSlot(entry);
        }

        // The old per-page views are removed using the previous PageCount, which is replaced only
        // after this loop.
        for (int page = 0; page < PageCount; page++)
        {
            RemoveImageView(page);
            RemoveGridView(page);
        }

        // screenBounds and PageCount are updated before UpdateOrientationLayout and RebuildPages,
        // which run after them.
        screenBounds = GetOrientedScreenSize(Dashboard.ScreenOrientation);

        PageCount = Dashboard.Pages.Length;

        UpdateOrientationLayout();

        // Colors that fail to parse fall back to the ColorDefaults values.
        BackgroundImage.Background = new ColorDrawable(DashboardColors2.ParseColor(Dashboard.Colors.Background, ColorDefaults.Background));
        Overlay.Background = new ColorDrawable(DashboardColors2.ParseColor(Dashboard.Colors.Alarm, ColorDefaults.Alarm));

        RebuildPages();
        UpdateBackgroundImage();
        ApplyEditVisibility(IsCompact);
        InvalidateOptionsMenu();

        // The previous selection belonged to widgets that have just been removed, so it is
        // cleared.
        SelectedJoypad = null;
    }

    void UpdateBackgroundImage()
    {
        // Only Single mode shows a shared image. Other modes, and a missing image file, clear the
        // bitmap.
        if (Dashboard.BackgroundMode == BackgroundMode.Single)
        {
            var img = BlockWriter.LoadBackgroundImage(DashboardName);

            if (img != null)
            {
                BackgroundImage.SetImageBitmap(BitmapFactory.DecodeByteArray(img, 0, img.Length));
            }
            else
            {
                BackgroundImage.SetImageBitmap(null);
            }
        }
        else
        {
            BackgroundImage.SetImageBitmap(null);
        }
    }

    void UpdatePageImages()
    {
        for (int loop = 0; loop < Dashboard.Pages.Length; loop++)
        {
            // In ForEachPage mode each page loads its own image by index; in every other mode img
            // is null and the page's bitmap is cleared. PageImages must hold at least Pages.Length
            // entries.
            var img = Dashboard.BackgroundMode == BackgroundMode.ForEachPage ? BlockWriter.LoadPageImage(DashboardName, loop) : null;

            if (img != null)
            {
                PageImages[loop].SetImageBitmap(BitmapFactory.DecodeByteArray(img, 0, img.Length));
            }
            else
            {
                PageImages[loop].SetImageBitmap(null);
            }
        }
    }
}

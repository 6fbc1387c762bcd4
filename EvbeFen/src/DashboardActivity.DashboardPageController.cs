/*
 * Builds the dashboard screen's view tree and loads, creates, saves and rebuilds dashboard files
 * onto it. CreateView assembles the layered layout once and stores the toolbars, scroller, page
 * layout, status area and overlay in fields that the other methods reuse. Opening a file follows a
 * fixed order: logging must be stopped, old views are cleared, the file is read, parameters are
 * filtered, pages and widgets are built, and then the background is set. ApplyDashboardSettings
 * repeats the clear, parameter and build steps for the file already in memory without reading it
 * again.
 */
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using EvbeFen.Logging;
using EvbeFen.XmlFiles;

using DrareTo;

internal partial class DashboardActivity : PresenterActivity
{
    private partial class DashboardPageController : LocationTracker<DashboardFileStore, DashboardActivity>, IJoypadListener
    {
        private View CreateView()
        {
            // The root is a FrameLayout, so children added later are drawn above earlier ones; the
            // order of the AddView calls at the end sets the layering.
            FrameLayout root = new FrameLayout(Activity);
            // Both toolbars get a black background with alpha 128 of 255, so the content behind
            // them stays partly visible.
            topToolbar = new Toolbar(new ContextThemeWrapper(Activity, 16974412))
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Top),
                Background = new ColorDrawable(new Android.Graphics.Color(0, 0, 0, 128)),
            };
            topToolbar.SetTitleTextColor(Android.Graphics.Color.White);
            bottomToolbar = new Toolbar(Activity)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Bottom),
                Background = new ColorDrawable(new Android.Graphics.Color(0, 0, 0, 128)),
            };
            // The three bottom-toolbar buttons are built the same way and differ only in image and
            // click handler: back, edit and settings.
            leftButton = new ImageButton(Activity, null, 16843563)
            {
                LayoutParameters = new Toolbar.LayoutParams(GravityFlags.Center),
            };
            leftButton.SetImageResource(2131099674);
            leftButton.Click += onBackPressedHandler;
            LeftButton = new ImageButton(Activity, null, 16843563)
            {
                LayoutParameters = new Toolbar.LayoutParams(GravityFlags.Center),
            };
            LeftButton.SetImageResource(2131099694);
            LeftButton.Click += onEditButtonPressedHandler;
            RightButton = new ImageButton(Activity, null, 16843563)
            {
                LayoutParameters = new Toolbar.LayoutParams(GravityFlags.Center),
            };
            RightButton.SetImageResource(2131099690);
            RightButton.Click += onSettingsButtonPressedHandler;
            bottomToolbar.AddView(leftButton);
            bottomToolbar.AddView(LeftButton);
            bottomToolbar.AddView(RightButton);
            // The horizontal scroller holds the page layout; touch events and scroll changes are
            // routed to the page-change handlers.
            PageScroll = new PagedScrollView(Activity)
            {
                HorizontalScrollBarEnabled = false,
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            PageScroll.Touch += OnTouch;
            // ViewTreeObserver.ScrollChanged is raised for scroll changes anywhere in the view
            // tree, not only in PageScroll.
            PageScroll.ViewTreeObserver.ScrollChanged += onPageChangedHandler;
            pageLayout = new DashboardAbsoluteLayout(Activity);
            // WrapContent width lets the content grow wider than the screen so the scroller can
            // move across the pages.
            FrameLayout scrollContent = new FrameLayout(Activity)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            };
            scrollContent.AddView(pageLayout);
            PageScroll.AddView(scrollContent);
            // The indicator's height is RequestCode converted from dips, with 10 dips of padding
            // above and below, and it sits at the bottom of the root.
            pageIndicator = new PageIndicatorView(Activity)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, DipsToPixels(RequestCode), GravityFlags.Bottom)
            };
            int padding = DipsToPixels(10);
            pageIndicator.SetPadding(0, padding, 0, padding);
            // ContentFrame covers the whole screen in white and centres an icon above a status
            // label that is 20 dips lower.
            ContentFrame = new FrameLayout(Activity)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                Background = new ColorDrawable(Android.Graphics.Color.White),
            };
            LinearLayout statusLayout = new LinearLayout(Activity)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Center),
                Orientation = Orientation.Vertical,
            };
            FrameLayout iconFrame = new FrameLayout(Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            OrientationIcon = new ImageView(Activity)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Center),
            };
            TextView statusText = new TextView(Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = DipsToPixels(20),
                },
                Gravity = GravityFlags.Center,
            };
            StatusLabel = statusText;
            iconFrame.AddView(OrientationIcon);
            statusLayout.AddView(iconFrame);
            statusLayout.AddView(StatusLabel);
            ContentFrame.AddView(statusLayout);
            backgroundImage = new ImageView(Activity)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            backgroundImage.SetScaleType(ImageView.ScaleType.CenterCrop);
            // The overlay starts invisible; BuildPages later gives it the dashboard's alarm
            // colour.
            Overlay = new View(Activity)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                Visibility = ViewStates.Invisible
            };
            // Stacking order from bottom to top: background image, pages, page indicator, status
            // frame, overlay, and the two toolbars.
            root.AddView(backgroundImage);
            root.AddView(PageScroll);
            root.AddView(pageIndicator);
            root.AddView(ContentFrame);
            root.AddView(Overlay);
            root.AddView(topToolbar);
            root.AddView(bottomToolbar);
            return root;
        }
        private void SetViewArea(View view, Rect area)
        {
            // Places the view at the given rectangle through DashboardAbsoluteLayout's own layout
            // parameters.
            view.LayoutParameters = new DashboardAbsoluteLayout.LayoutParams(area);
        }
        public string CreateDefaultDashboard(string name = null, XmlDashboardOrientation orientation = XmlDashboardOrientation.Portrait)
        {
            Rect bounds = GetScreenBounds(orientation);
            DisplayMetrics metrics = Activity.Resources.DisplayMetrics;
            // Pixel bounds are divided by ScaledDensity and truncated; for example, 1080 by 1920
            // px at 3.0 gives a 360 by 640 dashboard.
            int width = (int)(bounds.Width() / metrics.ScaledDensity);
            int height = (int)(bounds.Height() / metrics.ScaledDensity);
            string vehicleId = LoggingPreferencesManager.Instance.Catalog.ProfileName;
            EcuDefinition ecu = LoggingPreferencesManager.Instance.Catalog.Ecm;
            // With no ECU in the catalog, the dashboard is created with an empty parameter list
            // instead of null.
            LogParam[] logParams = (ecu != null) ? LoggingPreferencesManager.Instance.GetLogParams(ecu) : new LogParam[0];
            return DashboardFileStore.CreateDashboard(width, height, RequestCode, name, orientation, vehicleId, logParams);
        }
        public void LoadDashboard(string fileName)
        {
            // OpenDashboard throws while the writer is running, so logging is stopped first and
            // started again after the new file is open.
            if (Writer.IsRunning)
            {
                StopLogging();
            }
            OpenDashboard(fileName);
            StartLogging();
        }
        private void OpenDashboard(string fileName)
        {
            if (Writer.IsRunning)
            {
                throw new System.InvalidOperationException(ResourceText.GetString(852899));
            }
            // Clearing runs before dashboardFile is replaced, so it removes the previous
            // dashboard's views using the old pageCount.
            ClearDashboard();
            dashboardName = fileName;
            dashboardFile = DashboardFileStore.LoadDashboardFile(dashboardName);
            // The parameters are filtered against the new file before BuildPages reads them, and
            // the background image is read under the new dashboardName.
            UpdateParams();
            BuildPages();
            UpdateBackgroundImage();
            InitialPage = 0;
            ChangeDashboardPage(InitialPage);
            UpdateProgressOverlay();
        }
        private void OpenActiveDashboard()
        {
            string vehicleId = LoggingPreferencesManager.Instance.Catalog.ProfileName;
            string activeDashboard;
            // When the vehicle has no entry, TryGetValue leaves activeDashboard null, and that
            // null is passed to FindDashboardByVehicle.
            LoggingPreferencesManager.Instance.Settings.Dashboard.ActiveDashboards.TryGetValue(vehicleId, out activeDashboard);
            string fileName = DashboardFileStore.FindDashboardByVehicle(vehicleId, activeDashboard);
            if (fileName == null)
            {
                // When no file is found, a default portrait dashboard is written and its returned
                // file name is opened.
                fileName = CreateDefaultDashboard(null, XmlDashboardOrientation.Portrait);
            }
            OpenDashboard(fileName);
        }
        private void SaveDashboard()
        {
            DashboardFileStore.SaveDashboardFile(dashboardName, dashboardFile);
        }
        /// <summary>
        /// Saves the open dashboard, whose widget a widget's settings screen changed in place, and reads its file again.
        /// </summary>
        private void ReloadDashboardFile()
        {
            SaveDashboard();
            // Reading the file again replaces the in-memory object with what was just written.
            dashboardFile = DashboardFileStore.LoadDashboardFile(dashboardName);
        }
        /// <summary>
        /// Builds the pages and widgets again from the dashboard file.
        /// </summary>
        private void ApplyDashboardSettings()
        {
            // Unlike OpenDashboard, this keeps the loaded file and current page and also refreshes
            // the background layout.
            ClearDashboard();
            UpdateParams();
            BuildPages();
            UpdateBackground();
        }
        /// <summary>
        /// Takes every widget, grid and page image view off the page layout.
        /// </summary>
        private void ClearDashboard()
        {
            // The loop works over an array copy, so removing entries inside it cannot break the
            // enumeration of WidgetEntries.
            foreach (GaugeItem item in WidgetEntries.ToArray())
            {
                RemoveJoypad(item);
            }
            for (int page = 0; page < pageCount; page++)
            {
                RemoveGridView(page);
                RemoveBackImageView(page);
            }
            // Resetting pageCount to 0 means a second call removes nothing until BuildPages sets
            // it again.
            pageCount = 0;
        }
        private void AddGauge(GaugeItem item)
        {
            pageLayout.AddView(item.WidgetView);
            // The joypad is added after its widget view, so under the default drawing order it
            // lies on top of the widget.
            pageLayout.AddView(item.Joypad);
        }
        private void UpdateOrientation()
        {
            // Only Landscape in the file gives a landscape request; every other value requests
            // portrait.
            Activity.RequestedOrientation = dashboardFile.ScreenOrientation == XmlDashboardOrientation.Landscape ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
        }
        private void UpdateParams()
        {
            // The selected log parameters are filtered down to those the dashboard file uses, and
            // a unit-conversion map is built from the current unit settings.
            LogMessage[] selections = LoggingPreferencesManager.Instance.GetLogParamSelections();
            gauges = DashboardParamHelpers.FilterParamSets(selections, dashboardFile);
            paramMap = DashboardParamHelpers.BuildConversionMap(gauges, LoggingPreferencesManager.Instance.Settings.Units);
        }
        private void BuildPages()
        {
            GaugeItem[] items = WidgetEntries.ToArray();
            for (int i = 0; i < items.Length; i++)
            {
                AddGauge(items[i]);
            }
            for (int page = 0; page < pageCount; ++page)
            {
                AddGridView(page);
                AddBackImageView(page);
            }
            // Screen bounds and page count come from the file here, before CreateGrid runs.
            ScreenBounds = GetScreenBounds(dashboardFile.ScreenOrientation);
            pageCount = dashboardFile.Pages.Length;
            CreateGrid();
            // The background and alarm colours are parsed from the file's hex strings, with a
            // theme colour passed as the alternative.
            backgroundImage.Background = new ColorDrawable(HexColorConverter.ToColor(dashboardFile.Colors.Background, ThemeColors.DefaultBackground));
            Overlay.Background = new ColorDrawable(HexColorConverter.ToColor(dashboardFile.Colors.Alarm, ThemeColors.AccentColor));
            UpdateOrientation();
            SetEditMode(isLocked);
            ((Android.App.Activity)Activity).InvalidateOptionsMenu();
            // The old selection is dropped because its widgets were cleared.
            selectedJoypad = null;
        }
        private void UpdateBackground()
        {
            UpdateBackgroundImage();
            UpdateBackgroundLayout();
        }
        private void UpdateBackgroundImage()
        {
            // A bitmap is shown only in Single mode when stored image bytes exist; every other
            // case clears the image to null.
            if (dashboardFile.BackgroundMode == XmlDashboardBackgroundMode.Single)
            {
                byte[] imageData = DashboardFileStore.ReadDashboardBytes(dashboardName);
                if (imageData != null)
                {
                    backgroundImage.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length));
                    return;
                }
            }
            backgroundImage.SetImageBitmap(null);
        }
    }
}

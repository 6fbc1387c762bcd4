/*
 * Manages the dashboard's horizontally scrolled pages and the editing controls laid over them.
 * SetupPages drops trailing pages that hold no widgets, keeping the view arrays, the indicator,
 * the scroll width and the saved page list the same length. Adding or deleting a widget edits the
 * page's widget array in dashboardFile and saves it before the view changes. Tapping or a finished
 * countdown toggles the top toolbar, and widget editing hands data to a config activity chosen by
 * the widget's runtime type.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using EvbeFen.XmlFiles;
using DrareTo;
using Android.Content;
using Toolbar = Android.Widget.Toolbar;

internal partial class DashboardActivity : PresenterActivity
{
    private partial class DashboardPageController : LocationTracker<DashboardFileStore, DashboardActivity>, IJoypadListener
    {
        private void SetupPages()
        {
            // Scans from the last page down for the first page with a widget. If every page is
            // empty, lastPage stays 0, so one page is always kept.
            int lastPage = 0;
            for (int i = pageCount - 1; i >= 0; --i)
            {
                if (!IsPageEmpty(i))
                {
                    lastPage = i;
                    break;
                }
            }

            // Example: pageCount 4 with widgets only on pages 0 and 1 gives lastPage 1 and
            // newPageCount 2, so pages 2 and 3 lose their grid, stored file and back image.
            int newPageCount = lastPage + 1;
            for (int x = lastPage + 1; x < pageCount; x++)
            {
                RemoveGridView(x);
                DashboardFileStore.DeleteIndexedFile(dashboardName, x);
                RemoveBackImageView(x);
            }

            // Array.Resize keeps the leading elements, so the surviving pages keep their dots and
            // grid views at the same indexes.
            Array.Resize(ref pageDots, newPageCount);
            Array.Resize(ref gridViews, newPageCount);

            SetSpaceViewWidth(newPageCount);
            pageIndicator.NumPages = newPageCount;

            pageCount = newPageCount;
            // Truncated last, after pageCount is updated, so the saved page list matches the view
            // arrays in length.
            dashboardFile.Pages = dashboardFile.Pages.Take(pageCount).ToArray();
        }

        private void SetSpaceViewWidth(int w)
        {
            // The scroll content is one screen width per page, e.g. 1080 × 3 = 3240 pixels for
            // three pages.
            pageLayout.LayoutParameters = new FrameLayout.LayoutParams(ScreenBounds.Width() * w, ViewGroup.LayoutParams.MatchParent);
        }

        private bool IsPageEmpty(int page)
        {
            // Reads the runtime WidgetEntries, not the page's Widgets array in dashboardFile.
            return WidgetEntries.FindIndex(w => w.WidgetPage == page) == -1;
        }

        private void ChangeDashboardPage(int page)
        {
            // Pages sit side by side, one screen wide, so page 2 on a 1080-pixel screen scrolls to
            // x = 2160.
            PageScroll.ScrollX = ScreenBounds.Width() * page;
            pageIndicator.PageIndex = page;
        }

        private void HideSystemUI(bool hideSystemUI)
        {
            for (int i = 0; i < gridViews.Length; ++i)
            {
                // True makes the grids, joypads and bottom toolbar visible; false makes them
                // invisible.
                gridViews[i].Visibility = hideSystemUI ? ViewStates.Visible : ViewStates.Invisible;
            }

            foreach (GaugeItem item in WidgetEntries)
            {
                item.Joypad.Visibility = hideSystemUI ? ViewStates.Visible : ViewStates.Invisible;
            }

            if (hideSystemUI)
            {
                foreach (GaugeItem item in WidgetEntries)
                {
                    DashboardButtonWidgetView bcmv = item.WidgetView as DashboardButtonWidgetView;
                    if (bcmv == null)
                    {
                        continue;
                    }
                    bcmv.Enabled = true;
                }
            }
            else
            {
                // The false case hands button state to UpdateLoggingChanged instead of enabling
                // every button widget.
                UpdateLoggingChanged();
            }

            // The top toolbar also stays visible while isDragging is set, even when false is
            // passed.
            topToolbar.Visibility = hideSystemUI || isDragging ? ViewStates.Visible : ViewStates.Invisible;
            bottomToolbar.Visibility = hideSystemUI ? ViewStates.Visible : ViewStates.Invisible;

            // With one page the indicator shows only when true is passed.
            pageIndicator.Visibility = pageIndicator.NumPages > 1 || hideSystemUI ? ViewStates.Visible : ViewStates.Invisible;
            var pageIndicatorViewLayoutParams = new FrameLayout.LayoutParams(pageIndicator.LayoutParameters);
            // The bottom margin equals the toolbar height so the indicator sits just above the
            // visible toolbar.
            pageIndicatorViewLayoutParams.SetMargins(0, 0, 0, hideSystemUI ? bottomToolbar.Height : 0);
            pageIndicatorViewLayoutParams.Gravity = GravityFlags.Bottom;
            pageIndicator.LayoutParameters = pageIndicatorViewLayoutParams;
        }

        private void onBackPressedHandler(object sender, EventArgs e)
        {
            AddWidgetActivity.Editor = Activity;
            AddWidgetActivity.Colors = dashboardFile.Colors;
            // Sets the static editor and colors before starting AddWidgetActivity.
            Activity.StartActivityOnce(typeof(AddWidgetActivity));
        }

        private void onEditButtonPressedHandler(object sender, EventArgs e)
        {
            ShowWidgetEditor();
        }

        private void onSettingsButtonPressedHandler(object sender, EventArgs e)
        {
            // Yes runs DeleteSelectedWidget on the current selection; No does nothing.
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity)
                .SetMessage(Resource.String.msg_dashboard_quit)
                .SetPositiveButton(Resource.String.yes, new EventHandler<DialogClickEventArgs>(onDialogYesButtonPressedHandler))
                .SetNegativeButton(Resource.String.no, (object senderAlert, DialogClickEventArgs ex) =>
                {
                });
            builder.Create().Show();
        }

        private void onDialogYesButtonPressedHandler(object sender, DialogClickEventArgs e)
        {
            DeleteSelectedWidget();
        }

        private void GenerateNewGridView(XmlDashboardWidget newWidget)
        {
            if (newWidget == null)
            {
                // Checked first, before any page or save is touched.
                throw new ArgumentNullException("Added a null widget");
            }

            // Add this widget to the correct page
            int pageNumber = PageScroll.PageIndex;
            // The widget goes on the page currently scrolled to, not on a page stored on the
            // widget.
            var page = dashboardFile.Pages[pageNumber];
            var widgets = page.Widgets.Append(newWidget).ToArray();
            page.Widgets = widgets;

            // The check reads WidgetEntries, which this method has not yet given a view for the
            // new widget.
            if (IsPageEmpty(pageNumber))
            {
                AddLastPage();
            }

            // Saved before the view is built, so the file already holds the widget when its joypad
            // is selected.
            SaveDashboard();

            XmlDashboardColors colors = dashboardFile.Colors;
            GaugeItem item = GetTypedView(newWidget, pageNumber, colors);
            SelectJoypad(item.Joypad);
        }

        /// <summary>
        /// Open the configuration screen for the widget of the selected joypad.
        /// </summary>
        private void ShowWidgetEditor()
        {
            // selectedJoypad must be set. Each branch sets static fields on the target activity
            // before starting it with request code 1. A widget type not listed throws.
            XmlDashboardWidget widget = joypadSlots[selectedJoypad].WidgetDefinition;
            if (widget is XmlDashboardTextInstrument textInstrument)
            {
                WidgetConfigActivity.TextInstrument = textInstrument;
                WidgetConfigActivity.DefaultColors = dashboardFile.Colors;
                Activity.StartActivityOnce(typeof(WidgetConfigActivity), 1);
            }
            else if (widget is XmlDashboardBarInstrument barInstrument)
            {
                BarWidgetConfigActivity.SharedInstrument = barInstrument;
                BarWidgetConfigActivity.SharedColors = dashboardFile.Colors;
                Activity.StartActivityOnce(typeof(BarWidgetConfigActivity), 1);
            }
            else if (widget is XmlDashboardGaugeInstrument gaugInstrument)
            {
                GaugeWidgetConfigActivity.GaugeInstrument = gaugInstrument;
                GaugeWidgetConfigActivity.DashboardColors = dashboardFile.Colors;
                Activity.StartActivityOnce(typeof(GaugeWidgetConfigActivity), 1);
            }
            else if (widget is XmlDashboardChartInstrument chartInstrument)
            {
                ChartWidgetConfigActivity.ChartInstrument = chartInstrument;
                ChartWidgetConfigActivity.DashboardColors = dashboardFile.Colors;
                Activity.StartActivityOnce(typeof(ChartWidgetConfigActivity), 1);
            }
            else if (widget is XmlDashboardTextDigInstrument digInstrument)
            {
                DigitalTextWidgetConfigActivity.Widget = digInstrument;
                DigitalTextWidgetConfigActivity.SharedColors = dashboardFile.Colors;
                Activity.StartActivityOnce(typeof(DigitalTextWidgetConfigActivity), 1);
            }
            else if (widget is XmlDashboardLedInstrument ledInstrument)
            {
                LedWidgetConfigActivity.SharedLedInstrument = ledInstrument;
                LedWidgetConfigActivity.SharedColors = dashboardFile.Colors;
                Activity.StartActivityOnce(typeof(LedWidgetConfigActivity), 1);
            }
            else if (widget is XmlDashboardStartStopButtonWidget startStopButtonWidget)
            {
                StartStopButtonWidgetConfigActivity.StartStopButtonWidget = startStopButtonWidget;
                StartStopButtonWidgetConfigActivity.DashboardColors = dashboardFile.Colors;
                Activity.StartActivityOnce(typeof(StartStopButtonWidgetConfigActivity), 1);
            }
            else if (widget is XmlDashboardAddMarkButtonWidget markButtonWidget)
            {
                MarkButtonWidgetConfigActivity.AddMarkButtonWidget = markButtonWidget;
                MarkButtonWidgetConfigActivity.DashboardColors = dashboardFile.Colors;
                Activity.StartActivityOnce(typeof(MarkButtonWidgetConfigActivity), 1);
            }
            else
            {
                throw new Exception("unknown widget");
            }
        }

        private void DeleteSelectedWidget()
        {
            GaugeItem target = joypadSlots[selectedJoypad];

            var page = dashboardFile.Pages[target.WidgetPage];
            // Matches by reference, so every entry that is this same definition object is removed
            // from its page.
            page.Widgets = page.Widgets.Where((w) => w != target.WidgetDefinition).ToArray();

            // The file is saved before the joypad is removed and the selection cleared.
            SaveDashboard();
            RemoveJoypad(target);
            selectedJoypad = null;
        }

        private void onClickHandler(object sender, GestureDetector.SingleTapConfirmedEventArgs e)
        {
            UpdateImmersiveLayout();
        }

        private void StopHideTimer()
        {
            Activity.CancelCountdown();
        }

        private void StartHideTimer()
        {
            // Starts a 5000 ms countdown ticking every 1000 ms; OnCountdownFinished runs when it
            // ends.
            Activity.StartCountdown(5000, 1000);
        }

        protected override void OnCountdownFinished()
        {
            // Calls UpdateImmersiveLayout again, which flips isDragging back and hides the
            // toolbar.
            UpdateImmersiveLayout();
        }

        private void UpdateImmersiveLayout()
        {
            // Stopped first so an earlier countdown cannot fire after this toggle. Each tap or
            // finished countdown flips isDragging.
            StopHideTimer();
            isDragging = !isDragging;
            topToolbar.Visibility = isDragging ? ViewStates.Visible : ViewStates.Gone;

            if (isDragging)
            {
                // Only the shown state starts a timer, so the toolbar hides itself after five
                // seconds unless tapped again.
                StartHideTimer();
            }
        }

        private void onPageChangedHandler(object sender, EventArgs e)
        {
            // Page changes are ignored until hasSavedPage is set.
            if (!hasSavedPage)
            {
                return;
            }

            // The current page becomes InitialPage and the indicator is moved to it.
            InitialPage = PageScroll.PageIndex;
            pageIndicator.PageIndex = InitialPage;
        }

        public void OnJoypadShown(DashboardJoypadView joypad)
        {
            // Showing a joypad also makes it the selected one, which ShowWidgetEditor and
            // DeleteSelectedWidget act on.
            SelectJoypad(joypad);
        }
    }
}

/*
 * Positions dashboard widgets with the joypad and handles the record button's start and end
 * events. While a joypad is hidden, page scrolling and both toolbars are turned off and the
 * joypad's widget is made invisible. Once the joypad is measured, its rectangle is snapped to the
 * grid of the widget's page and applied to both views. That rectangle is then stored in the widget
 * definition, relative to its page and divided by the screen's scaled density. The helpers convert
 * between page-wide pixel rectangles and these stored values, and look for a free grid slot for a
 * new widget on the current page.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using EvbeFen.XmlFiles;
using DrareTo;

internal partial class DashboardActivity : PresenterActivity
{
    private partial class DashboardPageController : LocationTracker<DashboardFileStore, DashboardActivity>, IJoypadListener
    {
        /// <summary>
        /// Leaves scrolling, the toolbars and the widget hidden; OnJoypadMeasured for the same
        /// joypad is what turns them back on.
        /// </summary>
        public void OnJoypadHidden(DashboardJoypadView joypad)
        {
            PageScroll.ScrollingEnabled = false;
            SelectJoypad(joypad);
            joypadSlots[joypad].WidgetView.Visibility = ViewStates.Invisible;
            topToolbar.Visibility = ViewStates.Gone;
            bottomToolbar.Visibility = ViewStates.Gone;
        }

        public void OnJoypadLayout(DashboardJoypadView joypad, Rect rect)
        {
            SetViewArea(joypad, rect);
        }

        public void OnJoypadMeasured(DashboardJoypadView joypad, Rect rect)
        {
            var item = joypadSlots[joypad];
            var device = gridViews[item.WidgetPage];
            // The grid view comes from the widget's own page, so the snap matches the page the
            // widget is saved to.
            rect = SnapToGrid(rect, device);
            SetViewArea(joypad, rect);
            SetViewArea(item.WidgetView, rect);
            item.WidgetView.Visibility = ViewStates.Visible;
            var xml = item.WidgetDefinition;
            // Rectangles here use page-wide coordinates, so the page's left offset is removed
            // before saving.
            var newJoypadRect = TranslateToPage(item.WidgetPage, rect);
            SaveRect(newJoypadRect, xml);
            PageScroll.ScrollingEnabled = true;
            topToolbar.Visibility = ViewStates.Visible;
            bottomToolbar.Visibility = ViewStates.Visible;
        }

        #region Event Handlers

        /// <summary>
        /// Toggles the logging service based on whether Writer is open, and does nothing while the
        /// dashboard is locked.
        /// </summary>
        void RecordBackStart(object sender, EventArgs e)
        {
            if (!isLocked)
            {
                if (Writer.IsOpen)
                {
                    StopLoggingService();
                }
                else
                {
                    StartLoggingService();
                }
            }
        }

        /// <summary>
        /// Counts an event on Writer and shows a confirmation, and does nothing while the dashboard
        /// is locked.
        /// </summary>
        void RecordBackEnd(object sender, EventArgs e)
        {
            if (isLocked)
            {
                return;
            }
            Writer.IncrementEventCount();
            Activity.ShowSuccessMessage(ResourceText.GetString(852041));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Pages are screen-sized and sit side by side horizontally. For example, with a width of
        /// 1080, page 2 spans 2160 to 3240 with a top of 0.
        /// </summary>
        Rect GetPageRect(int pageIndex)
        {
            var x = ScreenBounds.Width() * pageIndex;
            var y = 0;
            var width = ScreenBounds.Width();
            var height = ScreenBounds.Height();

            return new Rect(x, y, x + width, y + height);
        }

        Rect GetGridSize()
        {
            var size = DipsToPixels(RequestCode);
            // Integer division rounds each side down to an even number of cells, and the grid is
            // then centered. For example, a width of 1080 with a cell of 100 gives
            // 1080/2/100*100*2 = 1000, so x = 40.
            var width = ScreenBounds.Width() / 2 / size * size * 2;
            var height = ScreenBounds.Height() / 2 / size * size * 2;
            var x = (ScreenBounds.Width() - width) / 2;
            var y = (ScreenBounds.Height() - height) / 2;
            return new Rect(x, y, x + width, y + height);
        }

        Rect GetSize(XmlDashboardWidget dashboardWidget)
        {
            var originalPosition = GetOriginalSize(dashboardWidget);
            Point position;
            // If no free slot is found, the widget is centered on the screen at its default size.
            if (!GetBestPosition(originalPosition, out position))
            {
                var x = ScreenBounds.CenterX() - originalPosition.Width() / 2;
                var y = ScreenBounds.CenterY() - originalPosition.Height() / 2;
                position = new Point(x, y);
            }
            return new Rect(position.X, position.Y, position.X + originalPosition.Width(), position.Y + originalPosition.Height());
        }

        /// <summary>
        /// Default sizes in dips are 120x240 for vertical bars, 90x90 for the two button widgets
        /// and 180x180 for everything else.
        /// </summary>
        Rect GetOriginalSize(XmlDashboardWidget dashboardWidget)
        {
            if (dashboardWidget is XmlDashboardVerticalBarInstrument)
            {
                return DipsToPixels(new Rect(0, 0, 120, 240));
            }
            else if (dashboardWidget is XmlDashboardStartStopButtonWidget || dashboardWidget is XmlDashboardAddMarkButtonWidget)
            {
                return DipsToPixels(new Rect(0, 0, 90, 90));
            }
            else
            {
                return DipsToPixels(new Rect(0, 0, 180, 180));
            }
        }

        /// <summary>
        /// The start/stop and add-mark buttons keep a fixed size.
        /// </summary>
        private bool CanResize(XmlDashboardWidget dashboardWidget)
        {
            if (dashboardWidget is XmlDashboardStartStopButtonWidget || dashboardWidget is XmlDashboardAddMarkButtonWidget)
            {
                return false;
            }
            return true;
        }

        bool IsSubMenuWidget(XmlDashboardWidget dashboardWidget)
        {
            return true;
        }

        bool GetBestPosition(Rect size, out Point location)
        {
            // Bounds of the existing widgets that pass IsPageIndex, in page-wide coordinates, so
            // they can be compared with the shifted area below.
            var grids = WidgetEntries.Where(IsPageIndex).Select(GetWidgetBounds).ToArray();
            var gridSize = GetGridSize();
            var pageRect = GetPageRect(PageScroll.PageIndex);
            var area = new Rect(gridSize);
            area.Offset(pageRect.Left, pageRect.Top);
            // If the widget is larger than the grid area, maxX or maxY is negative, the loops
            // never run and false is returned.
            var maxX = area.Width() - size.Width();
            var maxY = area.Height() - size.Height();

            var x = 0;
            var y = 0;
            var found = false;

            // Scans row by row from the top-left in steps of RequestCode and takes the first spot
            // that overlaps no widget. After the breaks, x and y still hold the spot that was
            // found.
            for (y = 0; y <= maxY; y += RequestCode)
            {
                for (x = 0; x <= maxX; x += RequestCode)
                {
                    var rect = new Rect(0, 0, size.Width(), size.Height());
                    rect.Offset(x + area.Left, y + area.Top);

                    var colliding = false;

                    for (var index = 0; index < grids.Length; index++)
                    {
                        var grid = grids[index];
                        if (Rect.Intersects(rect, grid))
                        {
                            colliding = true;
                            break;
                        }
                    }

                    if (!colliding)
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    break;
                }
            }

            if (found)
            {
                // x and y are offsets inside the area, so adding only the grid's origin gives a
                // position relative to the screen, not the page.
                location = new Point(x + gridSize.Left, y + gridSize.Top);
                return true;
            }

            location = new Point(0, 0);
            return false;
        }

        Rect TranslateToPage(int pageIndex, Rect rect)
        {
            var pageRect = GetPageRect(pageIndex);
            // Only the horizontal offset is removed, because every page's top is 0.
            rect.Offset(-pageRect.Left, 0);

            return rect;
        }

        Rect GetWidgetBounds(GaugeItem item)
        {
            var rect = GetRect(item.WidgetDefinition);
            var pageRect = GetPageRect(item.WidgetPage);
            rect.Offset(pageRect.Left, pageRect.Top);
            return rect;
        }

        Rect GetRect(XmlDashboardWidget xml)
        {
            var metrics = Activity.Resources.DisplayMetrics;
            // Stored values are scaled by ScaledDensity and truncated to whole pixels. SaveRect
            // does the reverse, so a round trip can lose up to one unit.
            var height = (int)(xml.Height * metrics.ScaledDensity);
            var width = (int)(xml.Width * metrics.ScaledDensity);
            var x = (int)(xml.X * metrics.ScaledDensity);
            var y = (int)(xml.Y * metrics.ScaledDensity);

            return new Rect(x, y, x + width, y + height);
        }

        void SaveRect(Rect rect, XmlDashboardWidget dashboardWidget)
        {
            var metrics = Activity.Resources.DisplayMetrics;
            dashboardWidget.Height = (int)(rect.Height() / metrics.ScaledDensity);
            dashboardWidget.Width = (int)(rect.Width() / metrics.ScaledDensity);
            dashboardWidget.X = (int)(rect.Left / metrics.ScaledDensity);
            dashboardWidget.Y = (int)(rect.Top / metrics.ScaledDensity);
        }

        #endregion
    }
}

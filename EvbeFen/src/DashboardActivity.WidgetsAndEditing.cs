/*
 * Configures dashboard widget views and manages the paged grid of widgets, including an edit mode.
 * CreateGrid builds one background image view and one grid view per page of the loaded dashboard
 * file, then passes every widget of every page to GetTypedView. AddJoypadToGrid places a widget
 * and an overlay joypad view over the same rectangle and records the pair in WidgetEntries and
 * joypadSlots, which RemoveJoypad undoes. Entering edit mode stops logging and appends an empty
 * page; leaving it saves the dashboard, updates params and restarts logging.
 */
using System;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using EvbeFen.XmlFiles;
using DrareTo;

partial class DashboardActivity : PresenterActivity
{
    partial class DashboardPageController : LocationTracker<DashboardFileStore, DashboardActivity>, IJoypadListener
    {
        // Single param stuff

        void SetupInstrumentSingleParamWidget (DashboardInstrumentSingleParamWidgetView view,
                                               XmlDashboardSingleParamInstrument info)
        {
            view.ThresholdHigh = info.ThresholdHigh.Value;
            view.ThresholdLow = info.ThresholdLow.Value;
            view.ThresholdHighType = info.ThresholdHigh.Type;
            view.ThresholdLowType = info.ThresholdLow.Type;
        }

        // Start/stop button

        ColorStateList GetStartStopButtonTextColor (XmlDashboardStartStopButtonWidget widget)
        {
            var stop = HexColorConverter.ToAndroidColor(widget.Colors.StopColor, ThemeColors.OverlayColor);
            var start = HexColorConverter.ToAndroidColor(widget.Colors.StartColor, ThemeColors.ShadowColor);
            var disabled = HexColorConverter.ToAndroidColor(widget.Colors.DisabledColor, ThemeColors.DividerColor);

            // ColorStateList uses the first state set that matches, and a negative attribute means
            // that state must be absent. So an enabled, not activated button shows the start
            // color, an enabled, activated one shows the stop color, and any disabled button shows
            // the disabled color.
            var stateList = new int[][] {
                                    new[] {
                                        Android.Resource.Attribute.StateEnabled,
                                        -Android.Resource.Attribute.StateActivated,
                                    },
                                    new[] {
                                        Android.Resource.Attribute.StateEnabled,
                                        Android.Resource.Attribute.StateActivated,
                                    },
                                    new[] {
                                        -Android.Resource.Attribute.StateEnabled
                                    }
                                };
            // Each color's index matches its state set above, so the two arrays must keep the same
            // order.
            var colors = new int[] { start.ToArgb(), stop.ToArgb(), disabled.ToArgb() };
            var colorStateList = new ColorStateList(stateList, colors);
            return colorStateList;
        }

        // Add mark button

        ColorStateList GetAddMarkButtonTextColor (XmlDashboardAddMarkButtonWidget widget)
        {
            var enabled = HexColorConverter.ToAndroidColor(widget.Colors.EnabledColor, ThemeColors.ShadowColor);
            var disabled = HexColorConverter.ToAndroidColor(widget.Colors.DisabledColor, ThemeColors.DividerColor);

            // A disabled view fails the first set and falls through to the second.
            var stateList = new int[][] {
                                    new[] {
                                        Android.Resource.Attribute.StateEnabled,
                                    },
                                    new[] {
                                        -Android.Resource.Attribute.StateEnabled
                                    }
                                };
            var colors = new int[] { enabled.ToArgb(), disabled.ToArgb() };
            var colorStateList = new ColorStateList(stateList, colors);
            return colorStateList;
        }

        // View management

        GaugeItem AddJoypadToGrid (View widget, Rect rect, XmlDashboardWidget widgetInfo, int pageIndex)
        {
            // The incoming rect is relative to its page. Offsetting by the page rect moves it into
            // pageLayout coordinates; for example, (10,20) on a page starting at (1080,0) becomes
            // (1090,20).
            var joypadRect = GetPageRect(pageIndex);

            rect.Offset(joypadRect.Left, joypadRect.Top);

            SetViewArea(widget, rect);

            // The widget is added before the joypad, so the joypad comes later in pageLayout's
            // children and sits on top of the widget.
            pageLayout.AddView(widget);

            // isLocked holds the edit state, so the joypad is shown only in edit mode. Delegate
            // routes its events to this controller as the IJoypadListener.
            var joypad = new DashboardJoypadView(Activity)
            {
                MinSize = DipsToPixels(120),
                CornerPadsSize = DipsToPixels(50),
                Delegate = this,
                Visibility = isLocked ? ViewStates.Visible : ViewStates.Invisible,
                AllowResizing = CanResize(widgetInfo),
            };

            SetViewArea(joypad, rect);

            pageLayout.AddView(joypad);

            var info = new GaugeItem
            {
                WidgetView = widget,
                WidgetPage = pageIndex,
                Joypad = joypad,
                WidgetDefinition = widgetInfo,
            };

            // Both collections hold the same pair, and RemoveJoypad must clear both.
            WidgetEntries.Add(info);
            joypadSlots.Add(joypad, info);

            return info;
        }

        void RemoveJoypad (GaugeItem joypadInfo)
        {
            // Reverses AddJoypadToGrid by removing both views and both bookkeeping entries.
            pageLayout.RemoveView(joypadInfo.Joypad);
            pageLayout.RemoveView(joypadInfo.WidgetView);
            joypadSlots.Remove(joypadInfo.Joypad);
            WidgetEntries.Remove(joypadInfo);
        }

        void CreateGrid ()
        {
            int numPages = dashboardFile.Pages.Length;

            int i;

            SetSpaceViewWidth(numPages);

            pageIndicator.NumPages = numPages;

            pageDots = new ImageView[numPages];

            for (i = 0; i < numPages; i++)
                AddBackImageView(i);

            // Called after every page's background image view exists.
            UpdateBackgroundLayout();

            gridViews = new DashboardGridView[numPages];

            for (i = 0; i < numPages; i++)
                AddGridView(i);

            var colors = dashboardFile.Colors;
            for (int g = 0; g < numPages; g++)
            {
                XmlDashboardWidget widget;
                var widgets = dashboardFile.Pages[g].Widgets;
                for (int w = 0; w < widgets.Length; w++)
                {
                    widget = widgets[w];
                    GetTypedView(widget, g, colors);
                }
            }
        }

        void EnterEditMode ()
        {
            // Logging must stop first, because SetEditMode throws when edit mode is entered while
            // Writer is running.
            if (Writer.IsRunning)
                StopLogging();

            SetEditMode(true);
        }

        void LeaveEditMode ()
        {
            SetEditMode(false);
            // SetEditMode(false) runs SetupPages before the dashboard is saved and logging
            // restarts.
            SaveDashboard();
            UpdateParams();
            StartLogging();
        }

        public void SetEditMode (bool editing)
        {
            // Calling with the current state returns without side effects.
            if (editing == isLocked)
                return;

            if (editing && Writer.IsRunning)
                throw new InvalidOperationException(ResourceText.GetString(852129));

            isLocked = editing;
            if (editing)
                ClearInstrumentValues();

            isDragging = false;
            if (!editing)
            {
                // Leaving edit mode clears any joypad selection.
                if (selectedJoypad != null)
                {
                    selectedJoypad.Selected = false;
                    selectedJoypad = null;
                }
            }

            if (editing)
                UpdatePausePlayButton();

            // Entering edit mode appends a blank page, and leaving it rebuilds the pages through
            // SetupPages.
            if (editing)
                AddLastPage();
            else
                SetupPages();

            HideSystemUI(editing);

            // Rebuilds the options menu for the new mode.
            Activity.InvalidateOptionsMenu();
        }

        void AddLastPage ()
        {
            // pageCount is incremented first, so the new page's index is pageCount - 1.
            ++pageCount;

            SetSpaceViewWidth(pageCount);

            pageIndicator.NumPages = pageCount;

            // Array.Resize keeps the existing entries and adds one slot at the end for the new
            // page.
            Array.Resize(ref pageDots, pageCount);

            AddBackImageView(pageCount - 1);

            Array.Resize(ref gridViews, pageCount);

            AddGridView(pageCount - 1);

            // The file also gets an empty page, so its page list matches the added views.
            dashboardFile.Pages = dashboardFile.Pages.Append(new XmlDashboardPage()).ToArray();
        }
    }
}

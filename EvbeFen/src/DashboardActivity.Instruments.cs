/*
 * Pushes live values into the dashboard's instrument widgets and flashes an overlay while any
 * single-parameter instrument crosses its threshold. It also refreshes the start/stop and add-mark
 * buttons from the log writer's state and enables the side buttons from the selected joypad.
 * Helpers convert between dips and pixels using the display's scaled density. Touches go to the
 * gesture detector only while the page is unlocked, and log parameters are remapped to their
 * display form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using DrareTo;

internal partial class DashboardActivity : PresenterActivity
{
    private partial class DashboardPageController : LocationTracker<DashboardFileStore, DashboardActivity>, IJoypadListener
    {
        /// <summary>
        /// Pairs a widget's view with its page, joypad and XML definition; entries live in
        /// WidgetEntries and are looked up by joypad through joypadSlots.
        /// </summary>
        private struct GaugeItem
        {
            public View WidgetView;
            public int WidgetPage;
#pragma warning disable IDE0032, IDE0044
            public DashboardJoypadView Joypad;
            public XmlDashboardWidget WidgetDefinition;
#pragma warning restore IDE0032, IDE0044
        }

        /// <summary>
        /// ValueIndex is the slot within InstrumentView that UpdateValue writes, so one view can
        /// show several instruments.
        /// </summary>
        private struct InstrumentBinding
        {
            public XmlDashboardInstrument Instrument;
#pragma warning disable IDE0032, IDE0044
            public DashboardInstrumentWidgetView InstrumentView;
            public int ValueIndex;
#pragma warning restore IDE0032, IDE0044
        }

        private List<GaugeItem> WidgetEntries = new List<GaugeItem>();
        private Dictionary<DashboardJoypadView, GaugeItem> joypadSlots = new Dictionary<DashboardJoypadView, GaugeItem>();

        public DashboardPageController()
        {
        }

        /// <summary>
        /// Indexes FirstTable and InstrumentBindings with the same counter, so InstrumentBindings
        /// needs at least as many rows as FirstTable. The first pass writes every value, and the
        /// second ORs threshold checks across all bindings. Any alert calls ShowOverlay when
        /// HasModel is false; no alert calls HideOverlay when HasModel is true.
        /// </summary>
        private void UpdateInstrumentValues(TimingProfile instrumentValues)
        {
            for (int page = 0; page < instrumentValues.FirstTable.Length; ++page)
            {
                var instrumentColumns = InstrumentBindings[page];
                var instrumentValue = instrumentValues.FirstTable[page];
                for (int i = 0; i < instrumentColumns.Length; ++i)
                {
                    var instrumentColumn = instrumentColumns[i];
                    instrumentColumn.InstrumentView.UpdateValue(instrumentColumn.ValueIndex, instrumentValue, instrumentValues.Interval);
                }
            }

            var hasAlerts = false;
            for (int page = 0; page < instrumentValues.FirstTable.Length; ++page)
            {
                var instrumentColumns = InstrumentBindings[page];
                var instrumentValue = instrumentValues.FirstTable[page];
                for (int i = 0; i < instrumentColumns.Length; ++i)
                {
                    var instrumentColumn = instrumentColumns[i];
                    // Only single-parameter instruments take part in threshold checks, and other
                    // instrument kinds are skipped.
                    if (!(instrumentColumn.Instrument is XmlDashboardSingleParamInstrument instrument))
                        continue;

                    hasAlerts |= DashboardParamHelpers.IsThresholdTriggered(instrument, instrumentValue.Value);
                }
            }

            if (hasAlerts)
            {
                if (!HasModel)
                {
                    ShowOverlay();
                }
                // Returning here keeps an alert from falling through to the hide branch below.
                return;
            }

            if (HasModel)
            {
                HideOverlay();
            }
        }

        /// <summary>
        /// Only instrument widgets hold values to clear, and the overlay is hidden afterwards.
        /// </summary>
        private void ClearInstrumentValues()
        {
            foreach (var layout in WidgetEntries)
            {
                if (layout.WidgetView is DashboardInstrumentWidgetView instrumentWidget)
                {
                    instrumentWidget.ClearValues();
                }
            }
            HideOverlay();
        }

        /// <summary>
        /// Writer state is read once so all buttons reflect the same snapshot.
        /// </summary>
        private void UpdateLoggingChanged()
        {
            var isRunning = Writer.IsRunning;
            var isOpen = Writer.IsOpen;
            var isRecording = Writer.IsRecording;

            foreach (var layout in WidgetEntries)
            {
                if (layout.WidgetDefinition is XmlDashboardStartStopButtonWidget)
                {
                    var button = (DashboardButtonWidgetView)layout.WidgetView;
                    button.Text = isOpen ? ResourceText.GetString(851993) : ResourceText.GetString(852003);
                    button.Activated = isOpen;
                    // Start/stop is clickable only while the writer runs and is not recording, and
                    // its text and activated look follow isOpen.
                    button.Enabled = isRunning && !isRecording;
                    continue;
                }
                if (layout.WidgetDefinition is XmlDashboardAddMarkButtonWidget)
                {
                    var button = (DashboardButtonWidgetView)layout.WidgetView;
                    button.Enabled = isOpen;
                    continue;
                }
            }

            // Forces the options menu to be rebuilt so its items match the new logging state.
            Activity.InvalidateOptionsMenu();
        }

        private void UpdatePausePlayButton()
        {
            // The joypadSlots indexer throws KeyNotFoundException if selectedJoypad is not a key,
            // so a selected joypad must be registered there.
            LeftButton.Enabled = selectedJoypad != null && IsSubMenuWidget(joypadSlots[selectedJoypad].WidgetDefinition);
            // Disabled buttons are dimmed to 0.3 alpha.
            LeftButton.Alpha = LeftButton.Enabled ? 1 : 0.3f;
            RightButton.Enabled = selectedJoypad != null;
            RightButton.Alpha = RightButton.Enabled ? 1 : 0.3f;
        }

        private void ShowOverlay()
        {
            if (HasModel)
            {
                return;
            }
            Overlay.Visibility = ViewStates.Visible;
            // Toggles visibility every 100 ms, so one full on/off blink takes 200 ms.
            HideTimer = HandlerTimer.StartRepeating(TimeSpan.FromMilliseconds(100), (t) => {
                Overlay.Visibility = Overlay.Visibility == ViewStates.Visible ? ViewStates.Invisible : ViewStates.Visible;
            });
        }

        private void HideOverlay()
        {
            if (!HasModel)
            {
                return;
            }
            // The timer is cancelled before nulling it so the blinking callback stops and the
            // overlay ends invisible.
            HideTimer.Cancel();
            HideTimer = null;
            Overlay.Visibility = ViewStates.Invisible;
        }

        private int DipsToPixels(int dips) => DipsToPixelsF(Activity.Resources.DisplayMetrics.ScaledDensity, dips);

        /// <summary>
        /// Uses the inverse density with the same rounding. At density 2.625, 26 pixels gives 26 /
        /// 2.625 ≈ 9.90, plus 0.5, which is 10.
        /// </summary>
        private int PixelsToDips(int dips) => DipsToPixelsF(1 / Activity.Resources.DisplayMetrics.ScaledDensity, dips);

        private Android.Graphics.Rect DipsToPixels(Android.Graphics.Rect rect)
        {
            var factor = Activity.Resources.DisplayMetrics.ScaledDensity;
            return new Android.Graphics.Rect
            {
                Left = DipsToPixelsF(factor, rect.Left),
                Top = DipsToPixelsF(factor, rect.Top),
                Right = DipsToPixelsF(factor, rect.Right),
                Bottom = DipsToPixelsF(factor, rect.Bottom),
            };
        }

        private Android.Graphics.Rect PixelsToDips(Android.Graphics.Rect rect)
        {
            var factor = 1 / Activity.Resources.DisplayMetrics.ScaledDensity;
            return new Android.Graphics.Rect
            {
                Left = DipsToPixelsF(factor, rect.Left),
                Top = DipsToPixelsF(factor, rect.Top),
                Right = DipsToPixelsF(factor, rect.Right),
                Bottom = DipsToPixelsF(factor, rect.Bottom),
            };
        }

        /// <summary>
        /// Rounds by adding 0.5 and truncating. At factor 2.625, 10 dips gives 26.25 + 0.5 = 26.75,
        /// which becomes 26.
        /// </summary>
        private int DipsToPixelsF(float factor, int dips)
        {
            return (int)(dips * factor + 0.5f);
        }

        private void ScrollToInitialPage()
        {
            ChangeDashboardPage(InitialPage);
        }

        /// <summary>
        /// With a null event or no gesture detector, Handled is left untouched. While locked,
        /// Handled is false, so the touch reaches other handlers.
        /// </summary>
        void OnTouch(object sender, View.TouchEventArgs e)
        {
            if (e?.Event == null || Gestures == null)
            {
                return;
            }
            if (!isLocked)
            {
                e.Handled = Gestures.OnTouchEvent(e.Event);
                return;
            }
            e.Handled = false;
        }

        void OnDismissHint(object sender, DialogClickEventArgs e)
        {
            HideOverlay();
        }

        /// <summary>
        /// True for widgets on the page currently shown by PageScroll.
        /// </summary>
        private bool IsPageIndex(GaugeItem w) => w.WidgetPage == PageScroll.PageIndex;

        /// <summary>
        /// Keeps the header and swaps each parameter for its display counterpart in a new message.
        /// </summary>
        private LogMessage ConvertLogParams(LogMessage file)
        {
            return new LogMessage(
                file.Header,
                file.Parameters.Select((log) => LogParamForDisplay(log)).ToArray());
        }
        private LogParam LogParamForDisplay(LogParam log)
        {
            // The dictionary indexer throws if the parameter was never added to paramMap.
            return paramMap[log];
        }

        private LogParam LogParamForDisplay(XmlLogParamRef logParam)
        {
            return ResolveLogParam(logParam);
        }
    }
}

/*
 * Pushes live logging data and controller state into the dashboard's widgets and keeps the overlay
 * panel and toolbars in step with them. Each log snapshot is routed by channel index through the
 * binding groups into instrument views, then checked against instrument thresholds to decide
 * whether the overlay panel is shown or hidden. Button widgets and the navigation buttons are
 * refreshed from the controller state and the selected joypad. The widgetEntries list and the
 * bindingsByJoypad map are the lookup tables these methods read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using EvbeFen.Logging;
using DrareTo;

internal partial class DashboardController : LocationLoggerBase<BlockWriter>, IDashboardHost
{
    private struct WidgetEntry
    {
        public View View;
        public int PageIndex;
        public DashboardJoypadView Joypad;
        public PositionedWidget Control;
    }

    /// <summary>
    /// The widget an editor closed on: every other widget of its page stays.
    /// </summary>
    private sealed class EditorSession
    {
        public WidgetEntry targetEntry;

        /// <summary>
        /// Compares against the target entry's control, so only the widget the editor was opened on
        /// is excluded.
        /// </summary>
        public bool IsOtherJoypad(PositionedWidget widget) => widget != targetEntry.Control;
    }

    /// <summary>
    /// Selectors shared by the widget searches: a widget's bounds are its view's rectangle on the
    /// dashboard layout.
    /// </summary>
    private sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new DelegateCache();

        /// <summary>
        /// Copies the layout rectangle into a new Rect, so callers can change the result without
        /// moving the view; views whose layout params are not the dashboard layout's type fail the
        /// cast.
        /// </summary>
        public Android.Graphics.Rect GetWidgetBounds(WidgetEntry entry) => new Android.Graphics.Rect(((DashboardAbsoluteLayout.LayoutParams)entry.View.LayoutParameters).Rect);
    }

    private struct Binding
    {
        public Widget2 Source;
        public DashboardInstrumentWidgetView Instrument;
        /// <summary>
        /// Tells the instrument view which of its values this binding feeds.
        /// </summary>
        public int ParamIndex;
    }

    private List<WidgetEntry> widgetEntries = new List<WidgetEntry>();
    /// <summary>
    /// Gives UpdateNavigationButtons the entry of the selected joypad.
    /// </summary>
    private Dictionary<DashboardJoypadView, WidgetEntry> bindingsByJoypad = new Dictionary<DashboardJoypadView, WidgetEntry>();

    /// <summary>
    /// Channel i of the snapshot goes to binding group i, so bindingGroups needs at least as many
    /// groups as snapshot.Primary has entries.
    /// </summary>
    private void ApplyLogSnapshot(ChannelConfig snapshot)
    {
        for (int i = 0; i < snapshot.Primary.Length; ++i)
        {
            var group = bindingGroups[i];
            var measurement = snapshot.Primary[i];
            foreach (var binding in group)
                binding.Instrument.UpdateValue(binding.ParamIndex, measurement, snapshot.Interval);
        }

        // Every view has its value before thresholds are checked; only bindings whose source is an
        // Instrument can raise the alarm, and one exceeded threshold is enough.
        bool alarm = false;
        for (int i = 0; i < snapshot.Primary.Length; ++i)
        {
            var group = bindingGroups[i];
            var measurement = snapshot.Primary[i];
            foreach (var binding in group)
            {
                var instrument = binding.Source as Instrument;
                if (instrument != null)
                    alarm |= LogParamHelpers.IsThresholdExceeded(instrument, measurement.Value);
            }
        }

        // ShowPanel only acts while HasWidgetLayout is false and HidePanel only while it is true,
        // so each branch calls the one that would otherwise return at once.
        if (alarm)
        {
            if (!HasWidgetLayout)
                ShowPanel();
        }
        else
        {
            if (HasWidgetLayout)
                HidePanel();
        }
    }

    private void ResetInstrumentWidgets()
    {
        foreach (var w in widgetEntries)
        {
            var p = w.View as DashboardInstrumentWidgetView;
            if (p != null)
                p.ClearValues();
        }
        // Clearing every instrument's values also drops any alarm state, so the panel is hidden
        // together with them.
        HidePanel();
    }

    private void RefreshButtonWidgets()
    {
        bool connected = Controller.IsConnected;
        bool busy = Controller.IsBusy;
        bool logging = Controller.IsLogging;

        foreach (var w in widgetEntries)
        {
            if (w.Control is StartStopButtonWidget)
            {
                var b = (DashboardButtonWidgetView)w.View;
                b.Text = logging ? StringTable.GetString(111646) : StringTable.GetString(111877);
                b.Activated = logging;
                // The start/stop button takes its text and activated state from logging, but can
                // only be pressed while connected and not busy.
                b.Enabled = connected && !busy;
            }
            else if (w.Control is DashboardAddMarkButtonWidget)
            {
                var mark = (DashboardButtonWidgetView)w.View;
                mark.Enabled = logging;
            }
        }

        // The options menu is rebuilt so its items follow the same controller state as the
        // buttons.
        InvalidateOptionsMenu();
    }

    private void UpdateNavigationButtons()
    {
        // The null check short-circuits before the dictionary lookup, and a selected joypad must
        // be a key in bindingsByJoypad or the indexer throws.
        BackButton.Enabled = SelectedJoypad != null && AcceptAnyWidget(bindingsByJoypad[SelectedJoypad].Control);
        InfoButton.Enabled = SelectedJoypad != null;
        // Disabled buttons are drawn at 30 percent opacity.
        BackButton.Alpha = BackButton.Enabled ? 1f : 0.3f;
        InfoButton.Alpha = InfoButton.Enabled ? 1f : 0.3f;
    }

    private void ShowPanel()
    {
        if (HasWidgetLayout)
            return;
        Overlay.Visibility = ViewStates.Visible;
        // After 100 ms ToggleOverlayVisibility flips the overlay, so the panel just made visible
        // becomes invisible again.
        fadeTimer = DelayedTask.CreateOnce(TimeSpan.FromMilliseconds(100), ToggleOverlayVisibility);
    }

    private void HidePanel()
    {
        if (!HasWidgetLayout)
            return;
        fadeTimer.Cancel();
        fadeTimer = null;
        Overlay.Visibility = ViewStates.Invisible;
    }

    private void RefreshCurrentPage()
    {
        ScrollToPage(currentPage);
    }

    private void OnPageTouch(object sender, View.TouchEventArgs e)
    {
        if (e == null ||
            e.Event == null ||
            gestureDetector == null)
            return;
        // In compact mode the touch is left unhandled and passes on to other handlers.
        if (!IsCompact)
            e.Handled = gestureDetector.OnTouchEvent(e.Event);
        else
            e.Handled = false;
    }

    private WindowInsetsCompat ApplyWindowInsets(View v, WindowInsetsCompat insets)
    {
        int windowInsetType = WindowInsetsCompat.Type.SystemBars() |
                              WindowInsetsCompat.Type.DisplayCutout();
        Insets windowInset = insets.GetInsets(windowInsetType);

        topToolbar.SetPadding(windowInset.Left, windowInset.Top, windowInset.Right, 0);
        bottomToolbar.SetPadding(windowInset.Left, 0, windowInset.Right, windowInset.Bottom);

        // Each toolbar takes only the inset sides it touches; returning Consumed keeps the insets
        // from reaching child views.
        return WindowInsetsCompat.Consumed;
    }

    private void OnDialogClicked(object sender, DialogClickEventArgs e)
    {
        // The handler ignores which dialog button was pressed.
        ApplyEditorChanges();
    }

    private bool MatchesCurrentPage(WidgetEntry entry)
    {
        return entry.PageIndex == pageScroller.PageIndex;
    }

    private ParamBlock MapLogParamSet(ParamBlock block)
    {
        // Keeps the header and maps each parameter through UnitMap.
        return new ParamBlock(block.Header, block.Parameters.Select(MapLogParam).ToArray());
    }

    private LogParam MapLogParam(LogParam param)
    {
        return UnitMap[param];
    }

    private LogParam ResolveLogParam(ParamReference reference)
    {
        return LookupParam(reference);
    }

    private void ToggleOverlayVisibility(DelayedTask task)
    {
        if (Overlay.Visibility == ViewStates.Visible)
            Overlay.Visibility = ViewStates.Invisible;
        else
            Overlay.Visibility = ViewStates.Visible;
    }
}

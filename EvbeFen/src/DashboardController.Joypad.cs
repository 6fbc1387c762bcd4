/*
 * Handles the dashboard's edit mode. When a joypad overlay is dragged, the widget under it is
 * hidden and scrolling and toolbars are suspended. When the overlay is measured again, its
 * rectangle is snapped to the page grid, applied to both views and handed on in page-relative
 * form. A tap toggles the top toolbar, and a five-second timer toggles it back. New widgets are
 * placed by scanning a step-aligned central area of the current page for the first spot no other
 * widget overlaps, falling back to the screen centre.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Views;
using DrareTo;

internal partial class DashboardController : LocationLoggerBase<BlockWriter>, IDashboardHost
{
    private void OpenJoypadEditor()
    {
        TextInstrument textInstrument = null;
        // The selected joypad must have a binding; the dictionary lookup throws otherwise.
        var entry = bindingsByJoypad[SelectedJoypad];
        PositionedWidget control = entry.Control;
        textInstrument = control as TextInstrument;

        HudViewControllerBase controller = default;
        // TextInstrument is tested first, so it gets the parameter settings page even if it also
        // matches a later type; any other type reaches the throw below.
        if (textInstrument != null) controller = new ParameterSettingsController { Scheme = Dashboard.Colors, Parameter = textInstrument };
        else if (control is DashboardBarInstrument barInstrument) controller = new BarWidgetSettingsController { Scheme = Dashboard.Colors, Model = barInstrument };
        else if (control is GaugeInstrument gaugeInstrument) controller = new GaugeSettingsController { Scheme = Dashboard.Colors, Gauge = gaugeInstrument };
        else if (control is DashboardChartInstrument chartInstrument) controller = new ChartSettingsViewController { Scheme = Dashboard.Colors, Settings = chartInstrument };
        else if (control is TextDigInstrument textDigInstrument) controller = new ParameterDetailViewController { Scheme = Dashboard.Colors, Model = textDigInstrument };
        else if (control is LedInstrument ledInstrument) controller = new DigitalParamController { Scheme = Dashboard.Colors, Model = ledInstrument };
        else if (control is StartStopButtonWidget startStopButton) controller = new StartStopButtonSettingsPage { Scheme = Dashboard.Colors, Colors = startStopButton };
        else if (control is DashboardAddMarkButtonWidget addMarkButton) controller = new ColorSettingsPage { Scheme = Dashboard.Colors, Theme3 = addMarkButton };
        else throw new Exception(StringTable.GetString(112514));
        NavigationController.PushViewController(controller, true);
        // Marks the dashboard as changed before the editor has applied anything.
        dashboardDirty = true;
    }

    private void ApplyEditorChanges()
    {
        var session = new EditorSession();
        session.targetEntry = bindingsByJoypad[SelectedJoypad];
        DashboardPage page = Dashboard.Pages[session.targetEntry.PageIndex];
        // Keeps only widgets that the session's IsOtherJoypad predicate accepts, which rebuilds
        // the page's array without the selected joypad's widget.
        page.Widgets = page.Widgets.Where(session.IsOtherJoypad).ToArray();
        BuildItems();
        RemoveWidgetSlot(session.targetEntry);
        // Clearing the selection comes last because the steps above still read the bound entry.
        SelectedJoypad = null;
    }

    private void OnSingleTapConfirmed(object sender, GestureDetector.SingleTapConfirmedEventArgs e)
    {
        ToggleToolbars();
    }

    private void CancelAutoHide()
    {
        if (hideTimer == null) return;
        hideTimer.Cancel();
        hideTimer = null;
    }

    private void ScheduleAutoHide()
    {
        if (hideTimer != null) return;
        // Although the task repeats, each firing calls ToggleToolbars, which cancels it first, so
        // it acts only once per edit session.
        hideTimer = DelayedTask.CreateRepeating(TimeSpan.FromSeconds(5), OnAutoHideElapsed);
    }

    protected void OnAutoHideElapsed(DelayedTask task)
    {
        ToggleToolbars();
    }

    private void ToggleToolbars()
    {
        CancelAutoHide();
        // Each toggle cancels any pending timer first, and a new one starts only when entering
        // edit mode, so at most one timer exists.
        isEditing = !isEditing;
        topToolbar.Visibility = isEditing ? ViewStates.Visible : ViewStates.Gone;
        if (isEditing) ScheduleAutoHide();
    }

    private void SyncPageIndicator(object sender, EventArgs e)
    {
        // Only an expanded dashboard keeps the indicator in step with the scroller.
        if (!isExpanded) return;
        currentPage = pageScroller.PageIndex;
        pageIndicator.PageIndex = currentPage;
    }

    public void OnJoypadShown(DashboardJoypadView joypad)
    {
        SetSelectedJoypad(joypad);
    }

    public void OnJoypadHidden(DashboardJoypadView joypad)
    {
        // Scrolling stays off during a drag so the page does not swipe under the finger;
        // OnJoypadMeasured turns it back on.
        pageScroller.ScrollingEnabled = false;
        SetSelectedJoypad(joypad);
        // Hides the real widget while its overlay is dragged, so only the overlay shows.
        var entry = bindingsByJoypad[joypad];
        entry.View.Visibility = ViewStates.Invisible;
        topToolbar.Visibility = ViewStates.Gone;
        bottomToolbar.Visibility = ViewStates.Gone;
    }

    public void OnJoypadLayout(DashboardJoypadView joypad, Rect rect)
    {
        ApplyLayoutParams(joypad, rect);
    }

    public void OnJoypadMeasured(DashboardJoypadView joypad, Rect rect)
    {
        DashboardGridView grid = null;
        PositionedWidget control = null;
        var entry = bindingsByJoypad[joypad];
        grid = gridViews[entry.PageIndex];
        // Snapping uses the grid of the page the widget belongs to, not the page currently shown.
        rect = SnapRectToGrid(rect, grid);
        ApplyLayoutParams(joypad, rect);
        ApplyLayoutParams(entry.View, rect);
        entry.View.Visibility = ViewStates.Visible;
        control = entry.Control;
        Rect pageRect = default;
        // OffsetToPage shifts this Rect in place, after both views have already been laid out with
        // the screen coordinates.
        pageRect = OffsetToPage(entry.PageIndex, rect);
        DpToPixelRect(pageRect, control);
        // Undoes what OnJoypadHidden suspended.
        pageScroller.ScrollingEnabled = true;
        topToolbar.Visibility = ViewStates.Visible;
        bottomToolbar.Visibility = ViewStates.Visible;
    }

    private void OnConfirmClicked(object sender, EventArgs e)
    {
        // In compact mode the confirm and reset buttons do nothing.
        if (IsCompact) return;
        // Acts as a toggle: stops logging if it is running, otherwise starts it.
        if (Controller.IsLogging) TeardownLogging();
        else SetupLogging();
    }

    private void OnResetClicked(object sender, EventArgs e)
    {
        if (IsCompact) return;
        Controller.Reset();
        ShowSuccess(StringTable.GetString(112200));
    }

    private Rect GetPageRect(int pageIndex)
    {
        // Pages sit side by side, one screen wide each; with a 1080-pixel width, page 2 spans 2160
        // to 3240.
        var left = screenBounds.Width() * pageIndex;
        var top = 0;
        var width = screenBounds.Width();
        var height = screenBounds.Height();
        return new Rect(left, top, left + width, top + height);
    }

    private Rect GetCenteredRect()
    {
        var step = ToPixels(DefaultInterval);
        // Integer division rounds each half-size down to a whole number of steps, then doubles it;
        // a width of 1080 with a 50-pixel step gives 540 → 500 → 1000, centred with 40 pixels on
        // each side.
        var width = screenBounds.Width() / 2 / step * step * 2;
        var height = screenBounds.Height() / 2 / step * step * 2;
        var left = (screenBounds.Width() - width) / 2;
        var top = (screenBounds.Height() - height) / 2;
        return new Rect(left, top, left + width, top + height);
    }

    private Rect GetWidgetRect(PositionedWidget widget)
    {
        var size = GetWidgetSize(widget);
        if (!TryFindFreePosition(size, out var position))
        {
            // The fallback centres the widget on the screen without any page offset and may
            // overlap other widgets.
            var x = screenBounds.CenterX() - size.Width() / 2;
            var y = screenBounds.CenterY() - size.Height() / 2;
            position = new Point(x, y);
        }

        var widgetRect = new Rect(position.X, position.Y, position.X + size.Width(), position.Y + size.Height());
        return widgetRect;
    }

    private Rect GetWidgetSize(PositionedWidget widget)
    {
        switch (widget)
        {
            // VerticalBarInstrument gets a tall size; the two button types get a small square;
            // every other widget gets 180 by 180 before ToPixelRect converts the size.
            case VerticalBarInstrument _: return ToPixelRect(new Rect(0, 0, 120, 240));
            case StartStopButtonWidget _: return ToPixelRect(new Rect(0, 0, 90, 90));
            case DashboardAddMarkButtonWidget _: return ToPixelRect(new Rect(0, 0, 90, 90));
            default: return ToPixelRect(new Rect(0, 0, 180, 180));
        }
    }

    private bool IsLabelWidget(PositionedWidget widget)
    {
        if (widget is StartStopButtonWidget) return false;
        if (widget is DashboardAddMarkButtonWidget) return false;
        return true;
    }

    private bool AcceptAnyWidget(PositionedWidget widget)
    {
        return true;
    }

    private bool TryFindFreePosition(Rect size, out Point position)
    {
        // Only widgets on the current page count as obstacles.
        var occupied = widgetEntries
            .Where(MatchesCurrentPage)
            .Select(DelegateCache.Instance.GetWidgetBounds)
            .ToArray();
        var centered = GetCenteredRect();
        var page = GetPageRect(pageScroller.PageIndex);
        var area = new Rect(centered);
        area.Offset(page.Left, page.Top);
        var maxX = area.Width() - size.Width();
        // If the widget is larger than the area, a max is negative, the loops never run and the
        // search fails.
        var maxY = area.Height() - size.Height();

        // Scans row by row, top to bottom and left to right, in grid steps; the first free
        // candidate wins.
        for (var y = 0; y <= maxY; y += ToPixels(DefaultInterval))
        {
            for (var x = 0; x <= maxX; x += ToPixels(DefaultInterval))
            {
                var candidate = new Rect(0, 0, size.Width(), size.Height());
                candidate.Offset(x + area.Left, y + area.Top);
                var blocked = false;
                foreach (var occupiedRect in occupied)
                {
                    // Android's Rect.Intersects treats rectangles whose edges only touch as not
                    // overlapping.
                    if (Rect.Intersects(candidate, occupiedRect))
                    {
                        blocked = true;
                        break;
                    }
                }

                if (!blocked)
                {
                    // The candidate was tested in page-offset coordinates, but the returned point
                    // is relative to the screen.
                    position = new Point(x + centered.Left, y + centered.Top);
                    return true;
                }
            }
        }

        // The out value must be assigned even on failure; callers should ignore it when false is
        // returned.
        position = new Point(0, 0);
        return false;
    }

    private Rect OffsetToPage(int pageIndex, Rect rect)
    {
        var page = GetPageRect(pageIndex);
        rect.Offset(-page.Left, 0);
        return rect;
    }
}

/*
 * Converts dashboard widget geometry between layout units and screen pixels, clamps and snaps
 * dragged rectangles to the grid view, and measures the screen for the chosen edit orientation. It
 * also fills the controller's param blocks from Items. For each logged param, it builds the list
 * of widget bindings that show that param, by reversing UnitMap and matching each widget's
 * parameter references. A 50 ms delayed task drives periodic updates of instrument views, and
 * StopRefreshTimer cancels the task that StartRefreshTimer stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using EvbeFen.Logging;
using DrareTo;

internal partial class DashboardController : LocationLoggerBase<BlockWriter>, IDashboardHost
{
    /// <summary>
    /// Multiplies each layout value by ScaledDensity and truncates to int; for example, X=10 and
    /// Width=50 at density 2.0 give left 20 and right 120.
    /// </summary>
    private Android.Graphics.Rect convert(PositionedWidget g)
    {
        var m = (Activity).Resources.DisplayMetrics;
        var top = (int)(g.Y * m.ScaledDensity);
        var width = (int)(g.Width * m.ScaledDensity);
        var height = (int)(g.Height * m.ScaledDensity);
        var left = (int)(g.X * m.ScaledDensity);

        return new Android.Graphics.Rect(left, top, left + width, top + height);
    }


    /// <summary>
    /// Does the reverse of convert, dividing pixel edges by ScaledDensity with truncation, so a
    /// round trip can lose a fraction; for example, a 101-pixel width at density 2.0 becomes 50.
    /// </summary>
    private void DpToPixelRect(Android.Graphics.Rect rect, PositionedWidget g)
    {
        var m = (Activity).Resources.DisplayMetrics;
        g.Y = (int)(rect.Top / m.ScaledDensity);
        g.Height = (int)(rect.Height() / m.ScaledDensity);
        g.X = (int)(rect.Left / m.ScaledDensity);
        g.Width = (int)(rect.Width() / m.ScaledDensity);
    }


    /// <summary>
    /// Keeps a single joypad selected by clearing the old one's flag before marking g. Choosing the
    /// joypad that is already selected changes nothing.
    /// </summary>
    void SetSelectedJoypad(DashboardJoypadView g)
    {
        if (g != SelectedJoypad)
        {
            if (SelectedJoypad != null)
                SelectedJoypad.Selected = false;

            g.Selected = true;
            SelectedJoypad = g;
        }
    }


    /// <summary>
    /// Clamps in the order left, top, right, bottom against the centered display rect, moved to the
    /// grid view's origin. A rectangle keeps its size while shifting inside unless it is larger
    /// than the area. Then left and top snap to grid lines counted from the grid centre, and width
    /// and height snap to whole intervals.
    /// </summary>
    private Android.Graphics.Rect SnapRectToGrid(Android.Graphics.Rect rect, DashboardGridView gridView)
    {
        var displayrect = GetCenteredRect();
        var rect2 = new Android.Graphics.Rect(gridView.Left, gridView.Top, gridView.Right, gridView.Bottom);
        displayrect.Offset(rect2.Left, rect2.Top);

        // For example, with a display left edge of 100, a rect spanning 80..130 shifts to
        // 100..150.
        if (rect.Left < displayrect.Left)
        {
            var offX = displayrect.Left - rect.Left;
            rect.Left = displayrect.Left;
            rect.Right += offX;

            if (rect.Right > displayrect.Right)
                rect.Right = displayrect.Right;
        }

        if (rect.Top < displayrect.Top)
        {
            var offY = displayrect.Top - rect.Top;
            rect.Top = displayrect.Top;
            rect.Bottom += offY;

            if (rect.Bottom > displayrect.Bottom)
                rect.Bottom = displayrect.Bottom;
        }

        if (rect.Right > displayrect.Right)
        {
            var offX = rect.Right - displayrect.Right;
            rect.Right = displayrect.Right;
            rect.Left -= offX;

            if (rect.Left < rect2.Left)
                rect.Left = rect2.Left;
        }

        if (rect.Bottom > displayrect.Bottom)
        {
            var offY = rect.Bottom - displayrect.Bottom;
            rect.Top -= offY;
            rect.Bottom = displayrect.Bottom;

            if (rect.Top < displayrect.Top)
                rect.Top = displayrect.Top;
        }

        int left = rect.Left;

        // Counting from the grid view's horizontal centre keeps the grid lines symmetric about
        // that centre.
        left = SnapToInterval(left, rect2.CenterX(), gridView.Interval);
        int width = rect.Width();



        // Snapping against 0 rounds the width to a multiple of Interval, so a width under half an
        // interval becomes 0.
        width = SnapToInterval(width, 0, gridView.Interval);
        int top = rect.Top;

        top = SnapToInterval(top, rect2.CenterY(), gridView.Interval);
        int height = rect.Height();

        height = SnapToInterval(height, 0, gridView.Interval);
        return new Android.Graphics.Rect(left, top, left + width, top + height);
    }


    /// <summary>
    /// Rounds v to the nearest x + k*i. C# remainder keeps the sign of v - x, so rounding works on
    /// both sides. For example, v=137, x=100, i=20 gives remainder 17, which is more than 10, so
    /// the result is 140. With v=85, the remainder is -15 and the result is 80. An exact half goes
    /// toward x. i must be nonzero.
    /// </summary>
    static int SnapToInterval(int v, int x, int i)
    {
        int num = i / 2;
        int num2 = v - x;
        int num3 = num2 % i;
        v -= num3;
        if (Math.Abs(num3) > num)
        {
            v += i * Math.Sign(num3);
        }
        return v;
    }

    /// <summary>
    /// Swaps the sides so the longer one is horizontal in Landscape and vertical otherwise; for
    /// example, 1080x2400 in Landscape gives 2400x1080.
    /// </summary>
    private Android.Graphics.Rect GetOrientedScreenSize(EditMode mode)
    {
        var resolutionsize = GetScreenBounds();
        int width = resolutionsize.Width();
        int height = resolutionsize.Height();

        if (mode == EditMode.Landscape)
        {
            if (width < height)
                return new Android.Graphics.Rect(0, 0, height, width);

            return new Android.Graphics.Rect(0, 0, width, height);
        }

        if (height < width)
            return new Android.Graphics.Rect(0, 0, height, width);

        return new Android.Graphics.Rect(0, 0, width, height);
    }


    private Android.Graphics.Rect GetScreenBounds()
    {
        int width;
        int height;

        // At or above this API level it reads the current window's bounds. Otherwise it reads the
        // real metrics of the default display.
        if ((int)Build.VERSION.SdkInt >= DefaultInterval)
        {
            var mm = ((Android.App.Activity)Activity).WindowManager.CurrentWindowMetrics;
            width = mm.Bounds.Width();
            height = mm.Bounds.Height();
        }
        else
        {
            var mm2 = new DisplayMetrics();

            ((Android.App.Activity)Activity).WindowManager.DefaultDisplay.GetRealMetrics(mm2);

            width = mm2.WidthPixels;
            height = mm2.HeightPixels;
        }

        return new Android.Graphics.Rect(0, 0, width, height);

    }

    /// <summary>
    /// Refuses to run once the controller is running, because ParamBlocks is replaced here, one
    /// block per item. Bindings are then rebuilt to match.
    /// </summary>
    private void InitializeParams()
    {
        if (Controller.IsRunning)
            throw new InvalidOperationException("preset dashboards should already been generated before");

        Controller.ParamBlocks = Items.Select(MapLogParamSet).ToArray();

        BuildLookups();
    }

    private void BuildLookups()
    {
        var allParams = Controller.LogParams;

        // The reverse map turns each controller param back into the key that widgets reference.
        // Duplicate values in UnitMap make ToDictionary throw, and a param missing from the map
        // throws at the indexer below.
        Dictionary<LogParam, LogParam> dictionary = UnitMap.ToDictionary(x => x.Value, x => x.Key);

        // This array is indexed in step with Controller.LogParams, so slot i holds the bindings
        // for allParams[i].
        bindingGroups = new Binding[allParams.Length][];

        for (int i = 0; i < bindingGroups.Length; i++)
        {
            LogParam actualParam = allParams[i];
            LogParam dependencyCheckParam = dictionary[actualParam];
            bindingGroups[i] = FindBindingsFor(dependencyCheckParam);
        }
    }

    /// <summary>
    /// Adds one binding for each matching parameter slot, so a widget that references the param
    /// twice yields two bindings with different ParamIndex. The cast throws if that entry's view is
    /// not an instrument view.
    /// </summary>
    private Binding[] FindBindingsFor(LogParam param)
    {
        var bindings = new List<Binding>();

        foreach (WidgetEntry entry in widgetEntries)
        {
            var widget = entry.Control as Widget2;
            if (widget != null)
            {
                ParamReference[] parameters = widget.Parameters;
                for (int i = 0; i < parameters.Length; i++)
                {
                    ParamReference reference = parameters[i];
                    if (reference != null && reference.MatchesLogParam(param))
                    {
                        bindings.Add(new Binding { Source = widget, Instrument = (DashboardInstrumentWidgetView)entry.View, ParamIndex = i });
                    }
                }
            }
        }

        return bindings.ToArray();
    }

    /// <summary>
    /// Drops references that fail to resolve, so the result can be shorter than Parameters and no
    /// longer lines up with its indices.
    /// </summary>
    private LogParam[] GetParamsOf(Widget2 widget)
    {
        IEnumerable<LogParam> resolved = widget.Parameters.Select(ResolveLogParam);
        return resolved.Where(x => x != null).ToArray();
    }

    /// <summary>
    /// Returns null when no group in Items holds the reference. Otherwise it returns the UnitMap
    /// value for the param that was found.
    /// </summary>
    private LogParam LookupParam(ParamReference reference)
    {
        LogParam found = LogParamHelpers.FindParamInGroups(Items, reference);
        if (found == null)
        {
            return null;
        }
        LogParam result = UnitMap[found];
        return result;
    }

    private void StartRefreshTimer()
    {
        leftWidget = DelayedTask.CreateOnce(TimeSpan.FromMilliseconds(50.0), new Action<DelayedTask>(OnRefreshTick));
    }

    private void StopRefreshTimer()
    {
        leftWidget.Cancel();
        leftWidget = null;
    }

    /// <summary>
    /// Only instrument views receive PeriodicUpdate. Other entry views are skipped.
    /// </summary>
    private void OnRefreshTick(DelayedTask task)
    {
        foreach (WidgetEntry current in widgetEntries)
        {
            DashboardInstrumentWidgetView dashboardInstrumentWidgetView = current.View as DashboardInstrumentWidgetView;
            if (dashboardInstrumentWidgetView != null)
            {
                dashboardInstrumentWidgetView.PeriodicUpdate();
            }
        }
    }
}

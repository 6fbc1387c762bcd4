using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Views;
using DrareTo;
using EvbeFen.Dashboards;
using Xunit;

public class DashboardViewTests
{
    class Listener : IJoypadListener
    {
        public List<string> Events = new List<string>();
        public Rect Last;
        public void OnJoypadShown(DashboardJoypadView joypad) => Events.Add("shown");
        public void OnJoypadHidden(DashboardJoypadView joypad) => Events.Add("hidden");
        public void OnJoypadLayout(DashboardJoypadView joypad, Rect bounds) { Events.Add("layout"); Last = bounds; }
        public void OnJoypadMeasured(DashboardJoypadView joypad, Rect bounds) { Events.Add("measured"); Last = bounds; }
    }

    static void Drag(View view, float x, float y, float dx, float dy)
    {
        view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, x, y));
        view.OnTouchEvent(new MotionEvent(MotionEventActions.Move, x + dx, y + dy));
        view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, x + dx, y + dy));
    }

    [Fact]
    public void JoypadDragMovesTheWidgetAndCornerDragResizesItNoSmallerThanMinSize()
    {
        var listener = new Listener();
        var joypad = new DashboardJoypadView(null) { MinSize = 50, CornerPadsSize = 20, AllowResizing = true, Delegate = listener };
        joypad.Layout(0, 0, 100, 100);

        Drag(joypad, 50, 50, 10, 20);
        Assert.Equal(new[] { "shown", "hidden", "layout", "measured" }, listener.Events);
        Assert.Equal((10, 20, 110, 120), (listener.Last.Left, listener.Last.Top, listener.Last.Right, listener.Last.Bottom));

        Drag(joypad, 95, 95, -80, -10);
        Assert.Equal((0, 0, 50, 90), (listener.Last.Left, listener.Last.Top, listener.Last.Right, listener.Last.Bottom));
    }

    [Fact]
    public void ValueBeyondAThresholdTakesTheColourOfItsType()
    {
        var view = new DashboardTextWidgetView(null) { ThresholdHigh = 100, ThresholdHighType = DashboardThresholdType.Alarm,
            ThresholdLow = 10, ThresholdLowType = DashboardThresholdType.WarmingUp };
        int ColorFor(float value)
        {
            view.UpdateValue(0, new Measurement { Value = value, Label = value.ToString() }, System.TimeSpan.Zero);
            return view.ValueLabel.TextColors.DefaultColor;
        }
        Assert.Equal(view.AlarmColor.ToArgb(), ColorFor(101));
        Assert.Equal(view.NormalValueTextColor.ToArgb(), ColorFor(100));
        Assert.Equal(view.WarmingUpColor.ToArgb(), ColorFor(5));
        Assert.Equal(view.NormalValueTextColor.ToArgb(), ColorFor(50));
    }

    [Fact]
    public void ChartKeepsTheLastTimeSpanOfEachChannelAndItsAxesFollowTheData()
    {
        var chart = new DashboardChartWidgetView(null) { TimeSpanX = System.TimeSpan.FromSeconds(10), Min = float.NaN, Max = float.NaN };
        chart.AddChannel(Color.Red);
        foreach (var (t, v) in new[] { (0, 5f), (6, 20f), (12, 8f) })
            chart.UpdateValue(0, new Measurement { Value = v }, System.TimeSpan.FromSeconds(t));
        Assert.Equal(new[] { 20f, 8f }, chart.GetPoints(0).Select(p => p.Value));
        var axes = chart.Model.Axes;
        Assert.Equal((2.0, 12.0, 8.0, 20.0), (axes[0].Minimum, axes[0].Maximum, axes[1].Minimum, axes[1].Maximum));
        Assert.Equal(OxyPlot.OxyColors.Red, ((OxyPlot.Series.LineSeries)chart.Model.Series[0]).Color);
    }
}

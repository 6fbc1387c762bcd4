using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DrareTo
{
	/// <summary>
	/// A line chart with one line per channel over the last TimeSpanX; Min or Max NaN means the axis
	/// follows the data. With FreezeOnTap, a tap stops and restarts the updates.
	/// </summary>
	internal class DashboardChartWidgetView : DashboardInstrumentWidgetView
	{
		private readonly OxyPlot.Axes.LinearAxis _axisX = new OxyPlot.Axes.LinearAxis { Position = OxyPlot.Axes.AxisPosition.Bottom };
		private readonly OxyPlot.Axes.LinearAxis _axisY = new OxyPlot.Axes.LinearAxis { Position = OxyPlot.Axes.AxisPosition.Left };

		/// <summary>
		/// The chart's OxyPlot model: one line series per channel, time in seconds along X.
		/// </summary>
		public OxyPlot.PlotModel Model { get; } = new OxyPlot.PlotModel();

		public DashboardChartWidgetView(Context context) : base(context)
		{
			Initialize();
		}

		public DashboardChartWidgetView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public TextView NameLabel { get; private set; }

		public TimeSpan TimeSpanX { get; set; } = TimeSpan.FromSeconds(10);
		public int LineThickness { get; set; } = 4;
		public bool FreezeOnTap { get; set; } = true;
		public bool IsFrozen { get; private set; }

		public Color ChartAxesColor
		{
			get { return _chartAxesColor; }
			set { _chartAxesColor = value; _axisX.AxislineColor = _axisY.AxislineColor = _axisX.TextColor = _axisY.TextColor = _axisX.TicklineColor = _axisY.TicklineColor = value.ToOxyColor(); }
		}

		public Color ChartAreaBackgroundColor
		{
			get { return _chartAreaBackgroundColor; }
			set { _chartAreaBackgroundColor = value; Model.PlotAreaBackground = value.ToOxyColor(); }
		}

		private Color _chartAxesColor;
		private Color _chartAreaBackgroundColor;

		/// <summary>
		/// Sets the colours from a file's colour strings; a colour left empty keeps the current one.
		/// </summary>
		public EvbeFen.XmlFiles.XmlDashboardChartInstrumentColors Colors
		{
			set
			{
				NormalTitleTextColor = HexColorConverter.FromHex(value.NormalTitleText, NormalTitleTextColor);
				ChartAreaBackgroundColor = HexColorConverter.FromHex(value.ChartAreaBackground, ChartAreaBackgroundColor);
				ChartAxesColor = HexColorConverter.FromHex(value.ChartAxes, ChartAxesColor);
			}
		}

		private Color _normalTitleTextColor = Color.Black;

		public Color NormalTitleTextColor
		{
			get { return _normalTitleTextColor; }
			set { _normalTitleTextColor = value; NameLabel.SetTextColor(value); }
		}

		public int ChannelCount => Model.Series.Count;

		public IReadOnlyList<(TimeSpan Time, float Value)> GetPoints(int channel) =>
			Series(channel).Points.Select(p => (TimeSpan.FromSeconds(p.X), (float)p.Y)).ToList();

		private OxyPlot.Series.LineSeries Series(int channel) => (OxyPlot.Series.LineSeries)Model.Series[channel];

		private void Initialize()
		{
			NameLabel = new TextView(Context) { Gravity = GravityFlags.Center };
			AddView(NameLabel);
			Model.Axes.Add(_axisX);
			Model.Axes.Add(_axisY);
			ChartAxesColor = Color.Gray;
			ChartAreaBackgroundColor = Color.White;
		}

		public void AddChannel(Color color)
		{
			Model.Series.Add(new OxyPlot.Series.LineSeries { Color = color.ToOxyColor(), StrokeThickness = LineThickness });
		}

		public void ClearChannels()
		{
			Model.Series.Clear();
			Refresh();
		}

		/// <summary>
		/// The axes follow the time span and the value range, and the model is drawn again.
		/// </summary>
		private void Refresh()
		{
			double end = Model.Series.OfType<OxyPlot.Series.LineSeries>().SelectMany(s => s.Points).Select(p => p.X).DefaultIfEmpty(0).Max();
			_axisX.Minimum = end - TimeSpanX.TotalSeconds;
			_axisX.Maximum = end;
			var (min, max) = GetRangeY();
			_axisY.Minimum = min;
			_axisY.Maximum = max;
			Model.InvalidatePlot(true);
			Invalidate();
		}

		/// <summary>
		/// Adds a point to the channel and drops the points that fell out of the time span.
		/// </summary>
		public override void UpdateValue(int logParamIndex, Measurement logParamValue, TimeSpan time)
		{
			if (logParamValue == null) throw new ArgumentNullException(nameof(logParamValue));
			if (IsFrozen)
				return;

			var points = Series(logParamIndex).Points;
			points.Add(new OxyPlot.DataPoint(time.TotalSeconds, logParamValue.Value));
			points.RemoveAll(p => p.X < (time - TimeSpanX).TotalSeconds);
			Refresh();
		}

		public override void ClearValues()
		{
			foreach (var series in Model.Series.OfType<OxyPlot.Series.LineSeries>())
				series.Points.Clear();
			Refresh();
		}

		/// <summary>
		/// The visible value range: Min and Max, or the data's range where they are NaN.
		/// </summary>
		public (float Min, float Max) GetRangeY()
		{
			var values = Model.Series.OfType<OxyPlot.Series.LineSeries>().SelectMany(p => p.Points).Select(p => (float)p.Y).Where(v => !float.IsNaN(v)).ToList();
			float min = !float.IsNaN(Min) ? Min : values.Count > 0 ? values.Min() : 0;
			float max = !float.IsNaN(Max) ? Max : values.Count > 0 ? values.Max() : 0;
			return (min, max);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			if (!FreezeOnTap || e.Action != MotionEventActions.Up)
				return FreezeOnTap;
			IsFrozen = !IsFrozen;
			return true;
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			LayoutChild(NameLabel, new Rect(0, 0, r - l, (b - t) / 6));
		}
	}
}

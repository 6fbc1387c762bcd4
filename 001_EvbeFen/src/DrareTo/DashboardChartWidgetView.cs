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
		private readonly List<Color> _channelColors = new List<Color>();
		private readonly List<List<(TimeSpan Time, float Value)>> _channelPoints = new List<List<(TimeSpan, float)>>();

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

		public Color ChartAxesColor { get; set; } = Color.Gray;
		public Color ChartAreaBackgroundColor { get; set; } = Color.White;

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

		public int ChannelCount => _channelColors.Count;

		public IReadOnlyList<(TimeSpan Time, float Value)> GetPoints(int channel) => _channelPoints[channel];

		private void Initialize()
		{
			NameLabel = new TextView(Context) { Gravity = GravityFlags.Center };
			AddView(NameLabel);
		}

		public void AddChannel(Color color)
		{
			_channelColors.Add(color);
			_channelPoints.Add(new List<(TimeSpan, float)>());
		}

		public void ClearChannels()
		{
			_channelColors.Clear();
			_channelPoints.Clear();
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

			var points = _channelPoints[logParamIndex];
			points.Add((time, logParamValue.Value));
			points.RemoveAll(p => p.Time < time - TimeSpanX);
			Invalidate();
		}

		public override void ClearValues()
		{
			foreach (var points in _channelPoints)
				points.Clear();
			Invalidate();
		}

		/// <summary>
		/// The visible value range: Min and Max, or the data's range where they are NaN.
		/// </summary>
		public (float Min, float Max) GetRangeY()
		{
			var values = _channelPoints.SelectMany(p => p).Select(p => p.Value).Where(v => !float.IsNaN(v)).ToList();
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

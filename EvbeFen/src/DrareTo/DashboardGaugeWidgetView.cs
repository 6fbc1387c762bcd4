using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DrareTo
{
	/// <summary>
	/// A dial from Min to Max: the title above, the value and unit in the middle, the filled arc
	/// (Fraction of the track) in the value's colour, and the peak mark when ShowPeak is set.
	/// </summary>
	internal class DashboardGaugeWidgetView : DashboardInstrumentWithPeakWidgetView
	{
		private const string NoValueText = "----";

		private Color _normalTitleTextColor = Color.Black;
		private Color _normalValueTextColor = Color.Black;
		private Color _normalUnitTextColor = Color.Black;
		private Color _normalBarTrackColor = Color.Gray;
		private Color _normalBarFillColor = Color.Black;
		private Color _alarmColor = Color.Red;
		private Color _warmingUpColor = Color.Blue;

		public DashboardGaugeWidgetView(Context context) : base(context)
		{
			Initialize();
		}

		public DashboardGaugeWidgetView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public TextView NameLabel { get; private set; }
		public TextView ValueLabel { get; private set; }
		public TextView UnitLabel { get; private set; }

		/// <summary>
		/// Sets the colours from a file's colour strings; a colour left empty keeps the current one.
		/// </summary>
		public EvbeFen.XmlFiles.XmlDashboardGaugeInstrumentColors Colors
		{
			set
			{
				NormalTitleTextColor = HexColorConverter.FromHex(value.NormalTitleText, NormalTitleTextColor);
				NormalValueTextColor = HexColorConverter.FromHex(value.NormalValueText, NormalValueTextColor);
				NormalUnitTextColor = HexColorConverter.FromHex(value.NormalUnitText, NormalUnitTextColor);
				AlarmColor = HexColorConverter.FromHex(value.Alarm, AlarmColor);
				WarmingUpColor = HexColorConverter.FromHex(value.WarmingUp, WarmingUpColor);
				NormalBarTrackColor = HexColorConverter.FromHex(value.NormalBarTrack, NormalBarTrackColor);
				NormalBarFillColor = HexColorConverter.FromHex(value.NormalBarFill, NormalBarFillColor);
			}
		}

		public Color NormalTitleTextColor { get { return _normalTitleTextColor; } set { SetAndRun(ref _normalTitleTextColor, value, OnColorsChanged); } }
		public Color NormalValueTextColor { get { return _normalValueTextColor; } set { SetAndRun(ref _normalValueTextColor, value, OnColorsChanged); } }
		public Color NormalUnitTextColor { get { return _normalUnitTextColor; } set { SetAndRun(ref _normalUnitTextColor, value, OnColorsChanged); } }
		public Color NormalBarTrackColor { get { return _normalBarTrackColor; } set { SetAndRun(ref _normalBarTrackColor, value, OnColorsChanged); } }
		public Color NormalBarFillColor { get { return _normalBarFillColor; } set { SetAndRun(ref _normalBarFillColor, value, OnColorsChanged); } }
		public Color AlarmColor { get { return _alarmColor; } set { SetAndRun(ref _alarmColor, value, OnColorsChanged); } }
		public Color WarmingUpColor { get { return _warmingUpColor; } set { SetAndRun(ref _warmingUpColor, value, OnColorsChanged); } }

		/// <summary>
		/// How much of the arc is filled, 0 to 1; 0 with no value or an empty range.
		/// </summary>
		public float Fraction
		{
			get { return (Max > Min) && !float.IsNaN(Value) ? Math.Clamp((Value - Min) / (Max - Min), 0f, 1f) : 0f; }
		}

		/// <summary>
		/// The colour of the filled arc and the value text for the current value.
		/// </summary>
		public Color ValueColor
		{
			get
			{
				if (ShouldUseAlarmColorForValue(Value))
					return AlarmColor;
				if (ShouldUseWarmingUpColorForValue(Value))
					return WarmingUpColor;
				return NormalBarFillColor;
			}
		}

		private void Initialize()
		{
			NameLabel = new TextView(Context) { Gravity = GravityFlags.Center };
			ValueLabel = new TextView(Context) { Gravity = GravityFlags.Center, Text = NoValueText, Typeface = Typeface.DefaultBold };
			UnitLabel = new TextView(Context) { Gravity = GravityFlags.Center };
			AddView(NameLabel);
			AddView(ValueLabel);
			AddView(UnitLabel);
			OnColorsChanged();
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int width = r - l, height = b - t, row = height / 4;
			LayoutChild(NameLabel, new Rect(0, 0, width, row));
			LayoutChild(ValueLabel, new Rect(0, row, width, 3 * row));
			LayoutChild(UnitLabel, new Rect(0, 3 * row, width, height));
		}

		public override void UpdateValue(int logParamIndex, Measurement logParamValue, TimeSpan time)
		{
			if (logParamIndex != 0) throw new ArgumentOutOfRangeException(nameof(logParamIndex));
			if (logParamValue == null) throw new ArgumentNullException(nameof(logParamValue));

			Value = logParamValue.Value;
			ValueLabel.Text = logParamValue.Label;
		}

		public override void ClearValues()
		{
			Value = float.NaN;
			ValueLabel.Text = NoValueText;
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			OnColorsChanged();
		}

		protected override void OnThresholdsChanged()
		{
			base.OnThresholdsChanged();
			OnColorsChanged();
		}

		private void OnColorsChanged()
		{
			if (NameLabel == null)
				return;
			NameLabel.SetTextColor(NormalTitleTextColor);
			ValueLabel.SetTextColor(ValueColor == NormalBarFillColor ? NormalValueTextColor : ValueColor);
			UnitLabel.SetTextColor(NormalUnitTextColor);
			Invalidate();
		}
	}
}

/*
 * Shows one measurement as three centred lines of text, name, value and unit, with the value line
 * coloured by the alarm and warming-up thresholds. Initialize creates the labels and OnSizeChanged
 * scales their text from the smaller side. OnMeasure splits the height into bands whose frames
 * OnLayout later applies, so a measure pass must come before layout. UpdateValue and ClearValues
 * set Value and the shown text, and both value changes and colour changes end in
 * UpdateValueLabelColor.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DrareTo
{
	internal class DashboardTextWidgetView : DashboardInstrumentSingleParamWidgetView
	{
		/// <summary>
		/// Shown in the value label before the first update and after ClearValues.
		/// </summary>
		private const string NoValueText = "----";

		public TextView NameLabel { get; private set; }

		public TextView ValueLabel { get; private set; }

		public TextView UnitLabel { get; private set; }

		/// <summary>
		/// Frames computed in OnMeasure and read in OnLayout; null until the first measure pass.
		/// </summary>
		private Rect _nameLabelFrame;

		private Rect _valueLabelFrame;

		private Rect _unitLabelFrame;

		/// <summary>
		/// Sets the colours from a file's colour strings; a colour left empty keeps the current one.
		/// </summary>
		public EvbeFen.XmlFiles.XmlDashboardTextInstrumentColors Colors
		{
			// Each assignment runs OnColorsChanged through SetAndRun, so one Colors set runs it
			// five times; a null value throws NullReferenceException on the first read.
			set
			{
				NormalTitleTextColor = HexColorConverter.FromHex(value.NormalTitleText, NormalTitleTextColor);
				NormalValueTextColor = HexColorConverter.FromHex(value.NormalValueText, NormalValueTextColor);
				NormalUnitTextColor = HexColorConverter.FromHex(value.NormalUnitText, NormalUnitTextColor);
				AlarmColor = HexColorConverter.FromHex(value.Alarm, AlarmColor);
				WarmingUpColor = HexColorConverter.FromHex(value.WarmingUp, WarmingUpColor);
			}
		}

		public Color NormalTitleTextColor
		{
			get { return _normalTitleTextColor; }
			set { SetAndRun(ref _normalTitleTextColor, value, OnColorsChanged); }
		}

		private Color _normalTitleTextColor = Color.Black;

		public Color NormalValueTextColor
		{
			get { return _normalValueTextColor; }
			set { SetAndRun(ref _normalValueTextColor, value, OnColorsChanged); }
		}

		private Color _normalValueTextColor = Color.Black;

		public Color NormalUnitTextColor
		{
			get { return _normalUnitTextColor; }
			set { SetAndRun(ref _normalUnitTextColor, value, OnColorsChanged); }
		}

		private Color _normalUnitTextColor = Color.Black;

		/// <summary>
		/// Applied only to the value label, and only when the threshold check for the current value
		/// selects it.
		/// </summary>
		public Color AlarmColor
		{
			get { return _alarmColor; }
			set { SetAndRun(ref _alarmColor, value, OnColorsChanged); }
		}

		private Color _alarmColor = Color.Red;

		public Color WarmingUpColor
		{
			get { return _warmingUpColor; }
			set { SetAndRun(ref _warmingUpColor, value, OnColorsChanged); }
		}

		private Color _warmingUpColor = Color.Blue;

		public DashboardTextWidgetView(Context context)
			: base(context)
		{
			Initialize();
		}

		public DashboardTextWidgetView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Initialize();
		}

		public DashboardTextWidgetView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			NameLabel = new TextView(Context)
			{
				Gravity = GravityFlags.Center,
			};
			NameLabel.SetTextColor(NormalTitleTextColor);
			NameLabel.SetMaxLines(1);

			ValueLabel = new TextView(Context)
			{
				Gravity = GravityFlags.Center,
				Text = NoValueText,
				Typeface = Typeface.DefaultBold,
			};
			ValueLabel.SetTextColor(NormalValueTextColor);
			ValueLabel.SetMaxLines(1);

			UnitLabel = new TextView(Context)
			{
				Gravity = GravityFlags.Center,
			};
			UnitLabel.SetTextColor(NormalUnitTextColor);
			UnitLabel.SetMaxLines(1);

			AddView(NameLabel);
			AddView(ValueLabel);
			AddView(UnitLabel);
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);

			// Example: w 300, h 150 gives size 150, so name and unit text are 18 px and value text
			// is 60 px.
			var size = Math.Min(w, h);
			NameLabel.SetTextSize(ComplexUnitType.Px, size * 0.15f * 0.8f);
			ValueLabel.SetTextSize(ComplexUnitType.Px, size * 0.5f * 0.8f);
			UnitLabel.SetTextSize(ComplexUnitType.Px, size * 0.15f * 0.8f);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			var width = MeasuredWidth;
			var height = MeasuredHeight;

			// At height 200: name 20..50, value 50..150, unit 150..180, leaving the top and bottom
			// tenths empty.
			var nameTopMargin = (int)(height * 0.1f);
			var nameHeight = (int)(height * 0.15f);
			var valueTopMargin = (int)(height * 0.25f);
			var valueHeight = (int)(height * 0.5f);
			var unitVMargin = (int)(height * 0.75f);
			var unitHeight = (int)(height * 0.15f);

			// Each label is measured to exactly its band's size, which OnLayout then reuses.
			MeasureChildWithExactSize(NameLabel, width, nameHeight);
			MeasureChildWithExactSize(ValueLabel, width, valueHeight);
			MeasureChildWithExactSize(UnitLabel, width, unitHeight);

			_nameLabelFrame = new Rect(
				0,
				nameTopMargin,
				width,
				nameTopMargin + nameHeight
			);

			_valueLabelFrame = new Rect(
				0,
				valueTopMargin,
				width,
				valueTopMargin + valueHeight
			);

			_unitLabelFrame = new Rect(
				0,
				unitVMargin,
				width,
				unitVMargin + unitHeight
			);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// Relies on OnMeasure having run so the three frames are set.
			LayoutChild(NameLabel, _nameLabelFrame);
			LayoutChild(ValueLabel, _valueLabelFrame);
			LayoutChild(UnitLabel, _unitLabelFrame);
		}

		public override void UpdateValue(int logParamIndex, Measurement logParamValue, TimeSpan time)
		{
			// Only index 0 is valid for this single-value widget; the shown text is the
			// measurement's Label, not a string formatted from Value.
			if (logParamIndex != 0) throw new ArgumentOutOfRangeException(nameof(logParamIndex));
			if (logParamValue == null) throw new ArgumentNullException(nameof(logParamValue));

			Value = logParamValue.Value;
			ValueLabel.Text = logParamValue.Label;
		}

		public override void ClearValues()
		{
			// The placeholder text replaces the last label and Value becomes NaN; the colour
			// follows through OnValueChanged.
			Value = float.NaN;
			ValueLabel.Text = NoValueText;
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();

			UpdateValueLabelColor();
		}

		private void OnColorsChanged()
		{
			NameLabel.SetTextColor(NormalTitleTextColor);
			// The value label goes through UpdateValueLabelColor so an alarm or warming-up colour
			// stays in force instead of being overwritten by the normal value colour.
			UpdateValueLabelColor();
			UnitLabel.SetTextColor(NormalUnitTextColor);
		}

		private void UpdateValueLabelColor()
		{
			// Alarm is checked before warming up, so alarm wins when both apply.
			if (ShouldUseAlarmColorForValue(Value))
			{
				ValueLabel.SetTextColor(AlarmColor);
			}
			else if (ShouldUseWarmingUpColorForValue(Value))
			{
				ValueLabel.SetTextColor(WarmingUpColor);
			}
			else
			{
				ValueLabel.SetTextColor(NormalValueTextColor);
			}
		}
	}
}

/*
 * Draws one measurement as a bar that fills a track in proportion to where the value sits between
 * Min and Max, with a thin peak marker and name, value and unit labels over it. Initialize builds
 * the child views once. OnMeasure splits the view into height bands and stores their frames, and
 * OnLayout places the children from those frames, so a measure pass must come before layout. The
 * fill length and marker position are recomputed from the track's laid-out size through the base
 * class change hooks for Value, PeakValue, Min and Max. Bar and marker colours are chosen from
 * three ColorDrawable instances, which are rebuilt whenever any colour property is set.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DrareTo
{
	internal class DashboardBarWidgetView : DashboardInstrumentWithPeakWidgetView
	{
		/// <summary>
		/// Shown in the value label before the first update and after ClearValues.
		/// </summary>
		private const string NoValueText = "----";

		public TextView NameLabel { get; private set; }

		public TextView ValueLabel { get; private set; }

		public TextView UnitLabel { get; private set; }

		public enum Orientation
		{
			Horizontal,
			Vertical
		}

		private Orientation _barOrientation;

		/// <summary>
		/// Read by OnSizeChanged, OnMeasure and the two bar layout methods; setting it doesn't
		/// itself re-measure or resize text, so the new value is used at the next size change and
		/// measure pass.
		/// </summary>
		public Orientation BarOrientation { get { return _barOrientation; } set { _barOrientation = value; } }

		/// <summary>
		/// Sets the colours from a file's colour strings; a colour left empty keeps the current one.
		/// </summary>
		public EvbeFen.XmlFiles.XmlDashboardBarInstrumentColors Colors
		{
			// Each assignment below goes through SetAndRun, so one Colors set runs OnColorsChanged
			// seven times and rebuilds the drawables each time; a null value throws
			// NullReferenceException on the first read.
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

		/// <summary>
		/// Every colour setter runs OnColorsChanged even when the new colour equals the old one,
		/// because SetAndRun does not compare.
		/// </summary>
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

		public Color NormalBarTrackColor
		{
			get { return _normalBarTrackColor; }
			set { SetAndRun(ref _normalBarTrackColor, value, OnColorsChanged); }
		}

		private Color _normalBarTrackColor = Color.Gray;

		public Color NormalBarFillColor
		{
			get { return _normalBarFillColor; }
			set { SetAndRun(ref _normalBarFillColor, value, OnColorsChanged); }
		}

		private Color _normalBarFillColor = Color.Black;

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

		/// <summary>
		/// The fill, alarm and warming-up drawables are shared: UpdateBarColor and
		/// UpdateBarPeakColor can give the bar and the marker the same instance, and
		/// OnColorsChanged replaces these instances rather than changing them.
		/// </summary>
		private ColorDrawable _normalBarFillDrawable;

		private ColorDrawable _alarmDrawable;

		private ColorDrawable _warmingUpDrawable;

		private View _barTrackView;

		private View _barView;

		private View _barPeakView;

		/// <summary>
		/// Frames computed in OnMeasure and consumed in OnLayout; null until the first measure
		/// pass.
		/// </summary>
		private Rect _nameLabelFrame;

		private Rect _valueLabelFrame;

		private Rect _unitLabelFrame;

		private Rect _barViewFrame;

		public DashboardBarWidgetView(Context context)
			: base(context)
		{
			Initialize();
		}

		public DashboardBarWidgetView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Initialize();
		}

		public DashboardBarWidgetView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			// Drawables are built from the initial colour fields before the child views below need
			// them as backgrounds.
			_normalBarFillDrawable = new ColorDrawable(NormalBarFillColor);
			_alarmDrawable = new ColorDrawable(AlarmColor);
			_warmingUpDrawable = new ColorDrawable(WarmingUpColor);

			_barTrackView = new View(Context)
			{
				Background = new ColorDrawable(NormalBarTrackColor),
			};
			_barView = new View(Context)
			{
				Background = _normalBarFillDrawable,
			};
			// Starts hidden; only UpdateBarPeakVisibility makes it visible once a peak value
			// arrives.
			_barPeakView = new View(Context)
			{
				Background = _normalBarFillDrawable,
				Visibility = ViewStates.Invisible,
			};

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

		   // Children draw in the order they are added, so the track, fill and marker sit under
		   // the labels that share the value band.
		   AddView(_barTrackView);
			AddView(_barView);
			AddView(_barPeakView);
			AddView(NameLabel);
			AddView(ValueLabel);
			AddView(UnitLabel);
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);

			// Text sizes follow the smaller side, in pixels. Example: w 400, h 200 gives size 200;
			// horizontal makes name and unit 24 px and value 80 px, vertical makes them 19 px and
			// 70 px.
			var size = Math.Min(w, h);
			switch (BarOrientation)
			{
				case Orientation.Horizontal:
				{
					NameLabel.SetTextSize(ComplexUnitType.Px, size * 0.15f * 0.8f);
					ValueLabel.SetTextSize(ComplexUnitType.Px, size * 0.5f * 0.8f);
					UnitLabel.SetTextSize(ComplexUnitType.Px, size * 0.15f * 0.8f);
					break;
				}

				case Orientation.Vertical:
				{
					NameLabel.SetTextSize(ComplexUnitType.Px, size * 0.1f * 0.95f);
					ValueLabel.SetTextSize(ComplexUnitType.Px, size * 0.5f * 0.7f);
					UnitLabel.SetTextSize(ComplexUnitType.Px, size * 0.1f * 0.95f);
					break;
				}
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// base.OnMeasure sets MeasuredWidth and MeasuredHeight from the specs; every band
			// below is a fraction of those.
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			var width = MeasuredWidth;
			var height = MeasuredHeight;

			int nameTopMargin, nameHeight, valueTopMargin, valueHeight, unitVMargin, unitHeight;
			int barHMargin, barTopMargin, barWidth, barHeight;

			switch (BarOrientation)
			{
				case Orientation.Horizontal:
				{
					// Horizontal bands at height 200: name 20..50, value and bar 50..150, unit
					// 150..180; the top and bottom tenths stay empty.
					nameTopMargin = (int)(height * 0.1f);
					nameHeight = (int)(height * 0.15f);
					valueTopMargin = (int)(height * 0.25f);
					valueHeight = (int)(height * 0.5f);
					unitVMargin = (int)(height * 0.75f);
					unitHeight = (int)(height * 0.15f);
					// The bar is inset 5% on each side: width 400 gives left 20 and width 360, so
					// the right edge is 380.
					barHMargin = (int)(width * 0.05f);
					barTopMargin = valueTopMargin;
					barWidth = (int)(width * 0.9f);
					barHeight = valueHeight;
					break;
				}

				case Orientation.Vertical:
				{
					// Vertical bands give the bar more height: name 0..10%, value and bar 10..90%,
					// unit 90..100%.
					nameTopMargin = (int)(height * 0.0f);
					nameHeight = (int)(height * 0.1f);
					valueTopMargin = (int)(height * 0.1f);
					valueHeight = (int)(height * 0.8f);
					unitVMargin = (int)(height * 0.9f);
					unitHeight = (int)(height * 0.1f);
					barHMargin = (int)(width * 0.05f);
					barTopMargin = valueTopMargin;
					barWidth = (int)(width * 0.9f);
					barHeight = valueHeight;
					break;
				}

				default:
					// Reached only by a cast to a value that is neither enum member.
					throw new Exception("Unexpected orientation");
			}

			// Only the labels are measured; the three bar views get their bounds directly from
			// Layout calls.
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

			_barViewFrame = new Rect(
				barHMargin,
				barTopMargin,
				barHMargin + barWidth,
				barTopMargin + barHeight
			);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			LayoutChild(NameLabel, _nameLabelFrame);
			LayoutChild(ValueLabel, _valueLabelFrame);
			LayoutChild(UnitLabel, _unitLabelFrame);
			// The track must be laid out before LayoutBarView and LayoutBarPeakView, which read
			// its Left, Top, Width and Height to place the fill and the marker.
			LayoutChild(_barTrackView, _barViewFrame);
			LayoutBarView();
			LayoutBarPeakView();
		}

		public override void UpdateValue(int logParamIndex, Measurement logParamValue, TimeSpan time)
		{
			// Only index 0 is accepted for this single-value widget; the label shows the
			// measurement's Label as given, not a string formatted from Value.
			if (logParamIndex != 0) throw new ArgumentOutOfRangeException(nameof(logParamIndex));
			if (logParamValue == null) throw new ArgumentNullException(nameof(logParamValue));

			Value = logParamValue.Value;
			ValueLabel.Text = logParamValue.Label;
		}

		public override void ClearValues()
		{
			// NaN makes LayoutBarView draw an empty bar and UpdateBarColor choose the normal fill.
			Value = float.NaN;
			ValueLabel.Text = NoValueText;
		}

		private void LayoutBarView()
		{
			float percent;
			// False when Min or Max is NaN, as both are by default, or when the range is empty or
			// inverted; the bar is then empty.
			if ((Max > Min) && !float.IsNaN(Value))
			{
				// make sure the value fits in the log param range
				var value = Value;
				// Clamping keeps the fill inside the track. Example: Min 0, Max 100, Value 150
				// clamps to 100, percent 1, full track; Value 25 on a 360 px track gives 90 px.
				value = Math.Min(value, Max);
				value = Math.Max(value, Min);

				// do the calculation
				percent = (value - Min) / (Max - Min);
			}
			else
			{
				percent = 0;
			}

			// For layout calculations
			switch (BarOrientation)
			{
				case Orientation.Horizontal:
				{
					// Horizontal fill grows rightward from the track's left edge.
					var barWidth = (int)(_barTrackView.Width * percent);
					_barView.Layout
					(
						_barTrackView.Left,
						_barTrackView.Top,
						_barTrackView.Left + barWidth,
						_barTrackView.Bottom
					);
					break;
				}

				case Orientation.Vertical:
				{
					// Vertical fill grows upward from the track's bottom edge.
					var barHeight = (int)(_barTrackView.Height * percent);
					_barView.Layout
					(
						_barTrackView.Left,
						_barTrackView.Bottom - barHeight,
						_barTrackView.Right,
						_barTrackView.Bottom
					);
					break;
				}
			}
		}

		private void LayoutBarPeakView()
		{
			// Marker thickness along the bar axis: 4 dp converted to pixels.
			var barPeakViewWidth = DpToPx(4);

			float percent;
			if ((Max > Min) && !float.IsNaN(PeakValue))
			{
				// make sure the value fits in the log param range
				var value = PeakValue;
				value = Math.Min(value, Max);
				value = Math.Max(value, Min);

				// do the calculation
				percent = (value - Min) / (Max - Min);
			}
			else
			{
				percent = 0;
			}

			// For layout calculations
			switch (BarOrientation)
			{
				case Orientation.Horizontal:
				{
					// Subtracting the marker thickness keeps it inside the track at percent 1.
					// Example: track 360, marker 8, percent 0.5 gives offset 176, so the marker
					// spans 176..184 from the track's left.
					var barPeakViewLeft = (int)((_barTrackView.Width - barPeakViewWidth) * percent);
					_barPeakView.Layout
					(
						_barTrackView.Left + barPeakViewLeft,
						_barTrackView.Top,
						_barTrackView.Left + barPeakViewLeft + barPeakViewWidth,
						_barTrackView.Bottom
					);
					break;
				}

				case Orientation.Vertical:
				{
					// Using 1 - percent puts higher values nearer the top. Example: track height
					// 160, marker 8, percent 0.25 gives 152 × 0.75 = 114 px below the track top.
					var barPeakViewTop = (int)((_barTrackView.Height - barPeakViewWidth) * (1 - percent));
					_barPeakView.Layout
					(
						_barTrackView.Left,
						_barTrackView.Top + barPeakViewTop,
						_barTrackView.Right,
						_barTrackView.Top + barPeakViewTop + barPeakViewWidth
					);
					break;
				}
			}
		}

		private void UpdateBarColor()
		{
			// NaN is checked first so the threshold checks never see a missing value; alarm takes
			// precedence over warming up when both apply.
			if (float.IsNaN(Value))
			{
				_barView.Background = _normalBarFillDrawable;
			}
			else if (ShouldUseAlarmColorForValue(Value))
			{
				_barView.Background = _alarmDrawable;
			}
			else if (ShouldUseWarmingUpColorForValue(Value))
			{
				_barView.Background = _warmingUpDrawable;
			}
			else
			{
				_barView.Background = _normalBarFillDrawable;
			}
		}

		private void UpdateBarPeakColor()
		{
			// Same precedence as UpdateBarColor, applied to the peak value.
			if (float.IsNaN(PeakValue))
			{
				_barPeakView.Background = _normalBarFillDrawable;
			}
			else if (ShouldUseAlarmColorForValue(PeakValue))
			{
				_barPeakView.Background = _alarmDrawable;
			}
			else if (ShouldUseWarmingUpColorForValue(PeakValue))
			{
				_barPeakView.Background = _warmingUpDrawable;
			}
			else
			{
				_barPeakView.Background = _normalBarFillDrawable;
			}
		}

		private void UpdateBarPeakVisibility()
		{
			// Comparisons with NaN are false, so a NaN Min or Max alone does not hide the marker;
			// visibility is recomputed only when the peak changes, not when Min or Max change.
			if (float.IsNaN(PeakValue) ||
				(Max < Min) ||
				(PeakValue < Min) || (PeakValue > Max))
			{
				_barPeakView.Visibility = ViewStates.Invisible;
			}
			else
			{
				_barPeakView.Visibility = ViewStates.Visible;
			}
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();

			// A new value moves the fill and may cross a threshold, so both length and colour are
			// refreshed; the marker is left to OnPeakValueChanged.
			LayoutBarView();
			UpdateBarColor();
		}

		protected override void OnMinChanged()
		{
			base.OnMinChanged();

			// A new range rescales both the fill and the marker; colours and marker visibility are
			// not recomputed here.
			LayoutBarView();
			LayoutBarPeakView();
		}

		protected override void OnMaxChanged()
		{
			base.OnMaxChanged();

			LayoutBarView();
			LayoutBarPeakView();
		}

		protected override void OnPeakValueChanged()
		{
			base.OnPeakValueChanged();

			LayoutBarPeakView();
			UpdateBarPeakColor();
			UpdateBarPeakVisibility();
		}

		protected override void OnThresholdsChanged()
		{
			base.OnThresholdsChanged();

			// Thresholds affect only the colour choice, not the geometry.
			UpdateBarColor();
			UpdateBarPeakColor();
		}

		private void OnColorsChanged()
		{
			// New instances replace the shared drawables; the two Update calls below then assign
			// them to the bar and the marker, which otherwise would keep drawing the old
			// instances.
			_normalBarFillDrawable = new ColorDrawable(NormalBarFillColor);
			_alarmDrawable = new ColorDrawable(AlarmColor);
			_warmingUpDrawable = new ColorDrawable(WarmingUpColor);

			_barTrackView.SetBackgroundColor(NormalBarTrackColor);
			UpdateBarColor();
			UpdateBarPeakColor();

			NameLabel.SetTextColor(NormalTitleTextColor);
			ValueLabel.SetTextColor(NormalValueTextColor);
			UnitLabel.SetTextColor(NormalUnitTextColor);
		}
	}
}

/*
 * Draws progress as a full circular track arc with a fill arc on top of it, plus a single-line
 * bold label centred inside. Setting Value, Min or Max recomputes the fill arc's end angle from
 * the clamped value. Switching to indeterminate mode fixes the arc at a fixed fraction and spins
 * it forever; switching back stops the spin and restores the real fraction. OnMeasure works out a
 * centred square from the smaller side and stores child frames, which OnLayout then applies, so
 * the frames exist only after a measure pass. Line width and label text size scale with that
 * square in OnSizeChanged.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Views.Animations;
using Android.Util;
using Color = Android.Graphics.Color;
using Rect = Android.Graphics.Rect;

namespace EvbeFen.Android
{
	/** A circular progress bar that displays progress with an arc.
	 *
	 * Supports both determinate and indeterminate modes. Draws a text with a value/progress.
	 */
	class CircularProgressBar : ViewGroup
	{
		TextView _valueLabel;
		Color _valueTextColor;
		Color _barTrackColor;
		Color _barFillColor;
		ArcView _barTrackView;
		ArcView _barView;
		Rect _valueLabelFrame;
		Rect _barViewFrame;
		int _min = 0;
		int _max = 100;
		int _value = 0;
		bool _isIndeterminate;
		
		public static Color DefaultBarFillColor = Color.Black;
		public static Color DefaultValueTextColor = Color.Black;
		
		public int Min
		{
			get { return _min; }
			set
			{
				_min = value;
				OnMinChanged();
			}
		}
		
		public int Max
		{
			get { return _max; }
			set
			{
				_max = value;
				OnMaxChanged();
			}
		}
		
		public int Value
		{
			get { return _value; }
			set
			{
				_value = value;
				OnValueChanged();
			}
		}
		
		public string ValueText
		{
			get { return _valueLabel.Text; }
			set { _valueLabel.Text = value; }
		}
		
		/// <summary>
		/// The setter does nothing when the value is unchanged, so setting true again does not
		/// restart the rotation.
		/// </summary>
		public bool IsIndeterminate
		{
			get { return _isIndeterminate; }
			set
			{
				if (value != _isIndeterminate)
				{
					_isIndeterminate = value;
					OnIsIndeterminateChanged();
				}
			}
		}
		
		public Color BarTrackColor
		{
			// LineColor is converted through int to build the returned Color.
			get { return new Color((int) _barTrackView.LineColor); }
			set { _barTrackView.LineColor = value; }
		}
		
		public Color BarFillColor
		{
			get { return new Color((int) _barView.LineColor); }
			set { _barView.LineColor = value; }
		}
		
		public Color ValueTextColor
		{
			get { return _valueTextColor; }
			set
			{
				_valueTextColor = value;
				_valueLabel.SetTextColor(value);
			}
		}
		
		public CircularProgressBar(Context context) : base(context) { Initialize(); }
		public CircularProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
		public CircularProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }
		
		void Initialize()
		{
			// Colors are read from the current theme's attributes; if an attribute does not
			// resolve, the gray or static default is used instead of throwing.
			_barTrackColor = Context.Theme.ResolveColorOrDefault(16844002, Color.Gray);
			_barFillColor = Context.Theme.ResolveColorOrDefault(16843827, DefaultBarFillColor);
			_valueTextColor = Context.Theme.ResolveColorOrDefault(16843827, DefaultValueTextColor);
			
			// The track always spans the whole circle, from 0 to 360 degrees.
			_barTrackView = new ArcView(Context)
			                {
				                LineColor = _barTrackColor,
				                StartAngle = 0,
				                EndAngle = 360
			                };
			// The fill arc starts empty, with an end angle of 0, until UpdateBarStroke sets it.
			_barView = new ArcView(Context)
		               {
			               LineColor = _barFillColor,
			               StartAngle = 0,
			               EndAngle = 0
		               };
			
			_valueLabel = new TextView(Context)
			              {
				              Gravity = GravityFlags.Center | GravityFlags.CenterHorizontal,
				              Typeface = Typeface.DefaultBold,
			              };
			_valueLabel.SetTextColor(_valueTextColor);
			_valueLabel.SetMaxLines(1);
			// Children are drawn in the order they are added, so the track is drawn over the label
			// and the fill is drawn over the track.
			AddView(_valueLabel);
			AddView(_barTrackView);
			AddView(_barView);
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			
			// Example: a 200×300 view gives size 200, a stroke of 20 px and a text size of 200 ×
			// 0.225 = 45 px.
			var size = Math.Min(w, h);
			var width = size;
			_barTrackView.LineWidth = (int) (size * 0.1f);
			_barView.LineWidth = _barTrackView.LineWidth;
			_valueLabel.SetTextSize(ComplexUnitType.Px, width * 0.5f * 0.45f);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			
			int w = this.MeasuredWidth;
			int h = this.MeasuredHeight;
			
			var size = Math.Min(w, h);
			var width = size;
			var height = size;
			
			// Example with w=300 and h=200: size is 200 and the offsets are 50 and 0. The label
			// box starts at (80, 50) and is 140×100, and the arc frame is (50, 0, 250, 200).
			int horizontalOffset = (w - width) / 2;
			int verticalOffset = (h - height) / 2;
			var x1 = (int) (horizontalOffset + width * 0.15f);
			var y1 = (int) (verticalOffset + height * 0.25f);
			var x2 = (int) (width * 0.7f);
			var y2 = (int) (height * 0.5f);
			MeasureChildWithExactSize(_valueLabel, x2, y2);
			MeasureChildWithExactSize(_barTrackView, width, height);
			MeasureChildWithExactSize(_barView, width, height);
			// The frames use this view's own coordinates and are kept for OnLayout.
			_valueLabelFrame = new Rect(x1, y1, x1 + x2, y1 + y2);
			_barViewFrame = new Rect(horizontalOffset, verticalOffset, horizontalOffset + width, verticalOffset + height);
		}
		
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// The l, t, r and b arguments are ignored; only the frames from the last OnMeasure are
			// used.
			LayoutChild(_valueLabel, _valueLabelFrame);
			LayoutChild(_barTrackView, _barViewFrame);
			LayoutChild(_barView, _barViewFrame);
		}
		
		void UpdateBarStroke(bool animated = false)
		{
			float progressAngle;
			if (_isIndeterminate)
			{
				// A fixed fifth of the circle, 72 degrees, is shown while the rotation animation
				// spins it.
				progressAngle = 0.2f;
			}
			else if (Max > Min)
			{
				float value = Value;
				value = Math.Min(value, Max);
				value = Math.Max(value, Min);
				// Example: with Min 0 and Max 200, a Value of 50 gives 0.25, so the end angle is
				// 90°, and a Value of 250 is clamped to 200, giving 360°.
				progressAngle = (value - Min) / (Max - Min);
			}
			else
			{
				// When Max <= Min the arc is empty, which also avoids dividing by zero or by a
				// negative range.
				progressAngle = 0;
			}
			_barView.EndAngle = 360 * progressAngle;
		}
		
		void OnValueChanged()
		{
			UpdateBarStroke();
		}
		
		void OnMinChanged()
		{
			UpdateBarStroke();
		}
		
		void OnMaxChanged()
		{
			UpdateBarStroke();
		}

		void OnIsIndeterminateChanged()
		{
			if (_isIndeterminate)
			{
				// The arc length is set before the spin starts, so the 72° segment is what
				// rotates.
				UpdateBarStroke();
				// One full turn about the arc's own centre every 2000 ms; a RepeatCount of -1
				// repeats it forever, and the linear interpolator keeps the speed constant.
				var animation = new RotateAnimation(0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
				            {
					            Duration = 2000,
					            RepeatCount = -1,
					            Interpolator = new LinearInterpolator()
				            };
				_barView.StartAnimation(animation);
			}
			else
			{
				// The animation is removed and the rotation reset before the real fraction is
				// redrawn.
				_barView.ClearAnimation();
				_barView.Rotation = 0;
				UpdateBarStroke();
			}
		}
		
		/// <summary>
		/// Exact specs force the child to the given size, whatever it would otherwise ask for.
		/// </summary>
		static void MeasureChildWithExactSize(View view, int width, int height)
		{
			var widthMeasureSpec = MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly);
			var heightMeasureSpec = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);
			view.Measure(widthMeasureSpec, heightMeasureSpec);
		}

		static void LayoutChild(View view, Rect rect)
		{
			view.Layout(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}
	}
}

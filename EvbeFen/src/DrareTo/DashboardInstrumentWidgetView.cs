/*
 * Base view group for dashboard instruments. It holds the Min and Max range and declares the
 * update and clear operations each widget implements. It also gives subclasses helpers to measure
 * and place children and to convert dp to pixels. Min and Max start as NaN, and their setters call
 * overridable change hooks.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace DrareTo
{
	internal abstract class DashboardInstrumentWidgetView : ViewGroup
	{
		public float Min
		{
			get { return _min; }
			set 
			{
				// NaN never equals itself, so assigning NaN always runs OnMinChanged, even when
				// Min is already NaN; the same holds for Max.
				if (value != _min)
				{
					_min = value;
					OnMinChanged();
				}
			}
		}

		private float _min = float.NaN;

		public float Max
		{
			get { return _max; }
			set 
			{
				if (value != _max)
				{
					_max = value;
					OnMaxChanged();
				}
			}
		}

		private float _max = float.NaN;

		public DashboardInstrumentWidgetView(Context context) : base(context)
		{
		}

		public DashboardInstrumentWidgetView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public DashboardInstrumentWidgetView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		public abstract void UpdateValue(int logParamIndex, Measurement logParamValue, TimeSpan time);

		public abstract void ClearValues();

		protected static void MeasureChildWithExactSize(View view, int width, int height)
		{
			var measuredContentWidth = MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly);
			var measuredContentHeight = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);
			view.Measure(measuredContentWidth, measuredContentHeight);
		}

		protected static void LayoutChild(View view, Rect rect)
		{
			view.Layout(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		public virtual void PeriodicUpdate()
		{
		}

		/// <summary>
		/// Stores the value and runs the action every time, with no equality check.
		/// </summary>
		protected void SetAndRun<T>(ref T field, T value, Action action)
		{
			field = value;
			action();
		}

		protected virtual void OnMinChanged()
		{
		}

		protected virtual void OnMaxChanged()
		{
		}

		protected int DpToPx(int dp)
		{
			// ScaledDensity also includes the user's font scale; adding 0.5 before truncating
			// rounds to the nearest pixel, e.g. 4 dp at 2.625 gives 11 px.
			var scale = Resources.DisplayMetrics.ScaledDensity;

			return (int)(dp * scale + 0.5f);
		}
	}
}

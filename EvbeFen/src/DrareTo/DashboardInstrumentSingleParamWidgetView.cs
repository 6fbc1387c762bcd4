using System;
using Android.Content;
using Android.Util;
using EvbeFen.Dashboards;

namespace DrareTo
{
	/// <summary>
	/// An instrument showing one value. A value above ThresholdHigh, or below
	/// ThresholdLow, is shown in the colour of that threshold's type.
	/// </summary>
	internal abstract class DashboardInstrumentSingleParamWidgetView : DashboardInstrumentWidgetView
	{
		private float _value = float.NaN;
		private float? _thresholdLow;
		private float? _thresholdHigh;
		private DashboardThresholdType _thresholdLowType;
		private DashboardThresholdType _thresholdHighType;

		public DashboardInstrumentSingleParamWidgetView(Context context) : base(context)
		{
		}

		public DashboardInstrumentSingleParamWidgetView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public DashboardInstrumentSingleParamWidgetView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		public float Value
		{
			get { return _value; }
			set { SetAndRun(ref _value, value, OnValueChanged); }
		}

		public float? ThresholdLow
		{
			get { return _thresholdLow; }
			set { SetAndRun(ref _thresholdLow, value, OnThresholdsChanged); }
		}

		public float? ThresholdHigh
		{
			get { return _thresholdHigh; }
			set { SetAndRun(ref _thresholdHigh, value, OnThresholdsChanged); }
		}

		public DashboardThresholdType ThresholdLowType
		{
			get { return _thresholdLowType; }
			set { SetAndRun(ref _thresholdLowType, value, OnThresholdsChanged); }
		}

		public DashboardThresholdType ThresholdHighType
		{
			get { return _thresholdHighType; }
			set { SetAndRun(ref _thresholdHighType, value, OnThresholdsChanged); }
		}

		protected bool ShouldUseAlarmColorForValue(float value)
		{
			return IsBeyondThreshold(value, DashboardThresholdType.Alarm);
		}

		protected bool ShouldUseWarmingUpColorForValue(float value)
		{
			return IsBeyondThreshold(value, DashboardThresholdType.WarmingUp);
		}

		private bool IsBeyondThreshold(float value, DashboardThresholdType type)
		{
			if (float.IsNaN(value))
				return false;
			return (ThresholdHigh.HasValue && ThresholdHighType == type && value > ThresholdHigh.Value)
				|| (ThresholdLow.HasValue && ThresholdLowType == type && value < ThresholdLow.Value);
		}

		protected virtual void OnValueChanged()
		{
		}

		protected virtual void OnThresholdsChanged()
		{
		}
	}
}

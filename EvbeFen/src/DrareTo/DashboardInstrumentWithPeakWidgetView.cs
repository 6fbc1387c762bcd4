using Android.Content;
using Android.Util;

namespace DrareTo
{
	/// <summary>
	/// A single-value instrument that can also mark the highest value seen since the value was last
	/// cleared (set to NaN). With ShowPeak off the peak stays NaN.
	/// </summary>
	internal abstract class DashboardInstrumentWithPeakWidgetView : DashboardInstrumentSingleParamWidgetView
	{
		private float _peakValue = float.NaN;
		private bool _showPeak;

		public DashboardInstrumentWithPeakWidgetView(Context context) : base(context)
		{
		}

		public DashboardInstrumentWithPeakWidgetView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public DashboardInstrumentWithPeakWidgetView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		public float PeakValue
		{
			get { return _peakValue; }
			protected set { SetAndRun(ref _peakValue, value, OnPeakValueChanged); }
		}

		public bool ShowPeak
		{
			get { return _showPeak; }
			set
			{
				_showPeak = value;
				PeakValue = value ? Value : float.NaN;
			}
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();

			if (!ShowPeak || float.IsNaN(Value))
				PeakValue = float.NaN;
			else if (float.IsNaN(PeakValue) || Value > PeakValue)
				PeakValue = Value;
		}

		protected virtual void OnPeakValueChanged()
		{
		}
	}
}

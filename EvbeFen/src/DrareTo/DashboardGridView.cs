using Android.Content;
using Android.Util;
using Android.Views;

namespace DrareTo
{
	/// <summary>
	/// The snap grid shown while a dashboard is edited: lines every Interval pixels.
	/// </summary>
	internal class DashboardGridView : View
	{
		private int _interval;

		public DashboardGridView(Context context) : base(context)
		{
		}

		public DashboardGridView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int Interval
		{
			get { return _interval; }
			set { _interval = value; Invalidate(); }
		}
	}
}

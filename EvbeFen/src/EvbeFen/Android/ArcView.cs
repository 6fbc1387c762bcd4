using Android.Content;
using Android.Views;
using Color = Android.Graphics.Color;

namespace EvbeFen.Android
{
	/// <summary>
	/// A ring segment from StartAngle to EndAngle (degrees), stroked LineWidth pixels wide in LineColor;
	/// CircularProgressBar stacks two of them as its track and its fill.
	/// </summary>
	class ArcView : View
	{
		Color _lineColor;
		float _startAngle;
		float _endAngle;
		int _lineWidth;

		public ArcView(Context context) : base(context) { }

		public Color LineColor
		{
			get { return _lineColor; }
			set { _lineColor = value; Invalidate(); }
		}

		public float StartAngle
		{
			get { return _startAngle; }
			set { _startAngle = value; Invalidate(); }
		}

		public float EndAngle
		{
			get { return _endAngle; }
			set { _endAngle = value; Invalidate(); }
		}

		public int LineWidth
		{
			get { return _lineWidth; }
			set { _lineWidth = value; Invalidate(); }
		}
	}
}

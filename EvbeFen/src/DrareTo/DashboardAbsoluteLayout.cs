using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace DrareTo
{
	/// <summary>
	/// Places each child at the rectangle given in its LayoutParams; the layout is as large as the
	/// rectangles together.
	/// </summary>
	internal class DashboardAbsoluteLayout : ViewGroup
	{
		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(Rect rect) : base(rect.Width(), rect.Height())
			{
				Rect = rect;
			}

			public Rect Rect { get; }
		}

		public DashboardAbsoluteLayout(Context context) : base(context)
		{
		}

		public DashboardAbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = 0, height = 0;
			for (int i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.LayoutParameters is LayoutParams p)
				{
					child.Measure(MeasureSpec.MakeMeasureSpec(p.Rect.Width(), MeasureSpecMode.Exactly),
						MeasureSpec.MakeMeasureSpec(p.Rect.Height(), MeasureSpecMode.Exactly));
					width = System.Math.Max(width, p.Rect.Right);
					height = System.Math.Max(height, p.Rect.Bottom);
				}
			}
			SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.LayoutParameters is LayoutParams p)
					child.Layout(p.Rect.Left, p.Rect.Top, p.Rect.Right, p.Rect.Bottom);
			}
		}
	}
}

using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DrareTo
{
	/// <summary>
	/// Scrolls horizontally one page (its own width) at a time; with ScrollingEnabled off, touches
	/// do not scroll it.
	/// </summary>
	internal class PagedScrollView : HorizontalScrollView
	{
		public PagedScrollView(Context context) : base(context)
		{
		}

		public PagedScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public bool ScrollingEnabled { get; set; } = true;

		public int PageIndex
		{
			get { return Width > 0 ? (int)Math.Round((double)ScrollX / Width) : 0; }
			set { ScrollTo(value * Width, 0); }
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			return ScrollingEnabled && base.OnTouchEvent(e);
		}
	}
}

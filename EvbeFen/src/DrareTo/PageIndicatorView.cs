using Android.Content;
using Android.Util;
using Android.Views;

namespace DrareTo
{
	/// <summary>
	/// One dot per page, the current page's dot highlighted.
	/// </summary>
	internal class PageIndicatorView : View
	{
		private int _numPages;
		private int _pageIndex;

		public PageIndicatorView(Context context) : base(context)
		{
		}

		public PageIndicatorView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int NumPages
		{
			get { return _numPages; }
			set { _numPages = value; Invalidate(); }
		}

		public int PageIndex
		{
			get { return _pageIndex; }
			set { _pageIndex = value; Invalidate(); }
		}
	}
}

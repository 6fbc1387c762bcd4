using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace DrareTo
{
	/// <summary>
	/// The start/stop and add-mark buttons of a dashboard; their colours follow the enabled and
	/// activated states through TextColors and BackgroundTintList.
	/// </summary>
	internal class DashboardButtonWidgetView : Button
	{
		private Color _textColor;

		public DashboardButtonWidgetView(Context context) : base(context)
		{
		}

		public DashboardButtonWidgetView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Color TextColor
		{
			get { return _textColor; }
			set { _textColor = value; SetTextColor(value); }
		}

		public new ColorStateList TextColors
		{
			get { return base.TextColors; }
			set { SetTextColor(value); }
		}
	}
}

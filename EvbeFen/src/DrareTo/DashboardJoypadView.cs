using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace DrareTo
{
	/// <summary>
	/// The overlay that moves and resizes a dashboard widget while editing. A touch reports
	/// OnJoypadShown; the first drag reports OnJoypadHidden, every move OnJoypadLayout with the new
	/// bounds, and the release OnJoypadMeasured with the final bounds. A drag that starts on a corner
	/// pad resizes, when AllowResizing is set, and keeps both sides at least MinSize.
	/// </summary>
	internal class DashboardJoypadView : View
	{
		private bool _selected;
		private float _startX;
		private float _startY;
		private Rect _startRect;
		private Rect _rect;
		private int _cornerX;
		private int _cornerY;
		private bool _dragging;

		public DashboardJoypadView(Context context) : base(context)
		{
		}

		public DashboardJoypadView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int MinSize { get; set; }

		public int CornerPadsSize { get; set; }

		public bool AllowResizing { get; set; }

		public IJoypadListener Delegate { get; set; }

		public bool Selected
		{
			get { return _selected; }
			set { _selected = value; Invalidate(); }
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down:
					_startX = e.RawX;
					_startY = e.RawY;
					_startRect = new Rect(Left, Top, Right, Bottom);
					_rect = new Rect(Left, Top, Right, Bottom);
					_cornerX = _cornerY = 0;
					if (AllowResizing)
					{
						float x = e.GetX(), y = e.GetY();
						int cornerX = x < CornerPadsSize ? -1 : x >= Width - CornerPadsSize ? 1 : 0;
						int cornerY = y < CornerPadsSize ? -1 : y >= Height - CornerPadsSize ? 1 : 0;
						if (cornerX != 0 && cornerY != 0)
						{
							_cornerX = cornerX;
							_cornerY = cornerY;
						}
					}
					_dragging = false;
					Delegate?.OnJoypadShown(this);
					return true;

				case MotionEventActions.Move:
					if (_startRect == null)
						return false;
					if (!_dragging)
					{
						_dragging = true;
						Delegate?.OnJoypadHidden(this);
					}
					_rect = MovedRect((int)(e.RawX - _startX), (int)(e.RawY - _startY));
					Delegate?.OnJoypadLayout(this, _rect);
					return true;

				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					if (_dragging)
						Delegate?.OnJoypadMeasured(this, _rect);
					_dragging = false;
					_startRect = null;
					return true;
			}

			return false;
		}

		private Rect MovedRect(int dx, int dy)
		{
			var r = new Rect(_startRect.Left, _startRect.Top, _startRect.Right, _startRect.Bottom);
			if (_cornerX == 0)
			{
				r.Left += dx;
				r.Right += dx;
				r.Top += dy;
				r.Bottom += dy;
				return r;
			}

			if (_cornerX < 0)
				r.Left = Math.Min(r.Left + dx, r.Right - MinSize);
			else
				r.Right = Math.Max(r.Right + dx, r.Left + MinSize);
			if (_cornerY < 0)
				r.Top = Math.Min(r.Top + dy, r.Bottom - MinSize);
			else
				r.Bottom = Math.Max(r.Bottom + dy, r.Top + MinSize);
			return r;
		}
	}
}

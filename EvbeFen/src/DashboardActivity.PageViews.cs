/*
 * Builds and maintains the per-page views of the dashboard controller. Background image views and
 * grid overlays are created over each page's rectangle and removed again by page index. Each
 * instrument description from the dashboard file becomes a matching widget view, which is handed
 * to AddJoypadToGrid. The background pass writes into the page image slots by index, so every page
 * must already hold a view before it runs. A separate check compares the real display size with
 * the expected screen bounds to decide whether the content frame is shown with a rotation or other
 * message.
 */
using System;
using System.Linq;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using DrareTo;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

internal partial class DashboardActivity : PresenterActivity
{
	private partial class DashboardPageController : LocationTracker<DashboardFileStore, DashboardActivity>, IJoypadListener
	{
		private void UpdateBackgroundLayout()
		{
			// Walks every page. In any mode other than ForEachPage each image is cleared, so
			// switching modes drops images left from an earlier pass.
			for (int i = 0; i < dashboardFile.Pages.Length; i++)
			{
				if (dashboardFile.BackgroundMode == XmlDashboardBackgroundMode.ForEachPage)
				{
					// Stored bytes are looked up by dashboard name and page index. A null result
					// means the page has no image, so its view is cleared rather than decoded.
					var pageBackground = DashboardFileStore.ReadIndexedFileBytes(dashboardName, i);
					if (pageBackground != null)
						pageDots[i].SetImageBitmap(BitmapFactory.DecodeByteArray(pageBackground, 0, pageBackground.Length));
					else
						pageDots[i].SetImageBitmap(null);
				}
				else
					pageDots[i].SetImageBitmap(null);
			}
		}

		private void UpdateProgressOverlay()
		{
			// GetRealSize fills the point with the full physical display size, which is then
			// compared against ScreenBounds in both orientations.
			var realsize = new Point(0, 0);
			Activity.WindowManager.DefaultDisplay.GetRealSize(realsize);

			bool show = false;
			// An exact match means the display already has the expected shape, so the frame is
			// hidden and hasSavedPage is set. For example, a real size of 1080x1920 against bounds
			// of 1080x1920 lands here, while 1920x1080 against the same bounds takes the next
			// branch.
			if (realsize.X == ScreenBounds.Width() && realsize.Y == ScreenBounds.Height())
			{
				hasSavedPage = true;
				show = false;
			}
			else if (realsize.X == ScreenBounds.Height() && realsize.Y == ScreenBounds.Width())
			{
				hasSavedPage = false;
				// The message names the orientation the dashboard file asks for, so the user is
				// told which way to turn the device.
				bool landscape = dashboardFile.ScreenOrientation == XmlDashboardOrientation.Landscape;
				OrientationIcon.SetImageResource(landscape ? 2131099720 : 2131099721);
				StatusLabel.Text = $"Please rotate your device to {(landscape ? "landscape" : "portrait")} mode!";
				show = true;
			}
			else
			{
				// Sizes that match neither orientation get a generic icon and text from the
				// resource lookup, and the frame is still shown.
				hasSavedPage = false;
				OrientationIcon.SetImageResource(2131099705);
				StatusLabel.Text = ResourceText.GetString(852764);
				show = true;
			}

			// Gone rather than Invisible, so the hidden frame takes no layout space.
			ContentFrame.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
		}

		void AddGridView(int pagenum)
		{
			var pr = GetPageRect(pagenum);
			// The grid is visible only while isLocked is set. Its spacing is RequestCode converted
			// from dips to pixels.
			var gridview = new DashboardGridView(Activity)
			{
				Interval = DipsToPixels(RequestCode),
				Visibility = isLocked ? ViewStates.Visible : ViewStates.Invisible
			};

			SetViewArea(gridview, pr);
			// The slot is stored so RemoveGridView can find the same view by page number later.
			gridViews[pagenum] = gridview;
			pageLayout.AddView(gridview);
		}
		void RemoveGridView(int pagenum)
		{
			pageLayout.RemoveView(gridViews[pagenum]);
			// Clearing the slot marks the page as having no grid, ready for a new AddGridView.
			gridViews[pagenum] = null;
		}
		void AddBackImageView(int pagenum)
		{
			var pr = GetPageRect(pagenum);
			var backImageView = new ImageView(Activity);

			// CenterCrop fills the whole page rectangle, cropping the image rather than leaving
			// borders.
			backImageView.SetScaleType(ImageView.ScaleType.CenterCrop);
			SetViewArea(backImageView, pr);
			// These are the views that UpdateBackgroundLayout later fills with page images.
			pageDots[pagenum] = backImageView;
			pageLayout.AddView(backImageView);
		}
		void RemoveBackImageView(int pagenum)
		{
			pageLayout.RemoveView(pageDots[pagenum]);
			pageDots[pagenum] = null;
		}

		/// <summary>
		/// Chooses a widget by the instrument's runtime type and configures its colours, labels and
		/// range, with the defaults merged with the instrument's own colours. It returns whatever
		/// AddJoypadToGrid makes of the widget for the given page. Single-parameter widgets use
		/// SingleOrDefault, so an instrument with several parameters throws here, and one with none
		/// passes null on to the helpers.
		/// </summary>
		GaugeItem GetTypedView(XmlDashboardWidget instrument, int pagenum, XmlDashboardColors defcolors)
		{
			var rect = GetRect(instrument);
			if (instrument is XmlDashboardTextInstrument)
			{
				var ti = (XmlDashboardTextInstrument)instrument;
				var texttempview = new DashboardTextWidgetView(Activity);
				var log = GetInstrumentParams(ti).SingleOrDefault();
				texttempview.Colors = DashboardParamHelpers.MergeTextColors(defcolors, ti.Colors);
				texttempview.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(ti, log);
				texttempview.UnitLabel.Text = DashboardParamHelpers.GetSingleParamUnit(ti, log);
				// Placeholder shown until the first value arrives.
				texttempview.ValueLabel.Text = "---";
				SetupInstrumentSingleParamWidget(texttempview, ti);
				return AddJoypadToGrid(texttempview, rect, instrument, pagenum);
			}
			else if (instrument is XmlDashboardVerticalBarInstrument)
			{
				// The vertical type is tested before the plain bar type, so an instrument matching
				// both still gets a vertical bar.
				var bi = (XmlDashboardVerticalBarInstrument)instrument;
				var bartempview = new DashboardBarWidgetView(Activity)
				{
					BarOrientation = DashboardBarWidgetView.Orientation.Vertical,
				};
				var log = GetInstrumentParams(bi).SingleOrDefault();
				bartempview.Colors = DashboardParamHelpers.MergeBarColors(defcolors, bi.Colors);
				bartempview.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(bi, log);
				bartempview.UnitLabel.Text = DashboardParamHelpers.GetSingleParamUnit(bi, log);
				bartempview.ValueLabel.Text = "---";
				// The parameter's display range is passed together with the instrument to
				// GetBarMin and GetBarMax, which pick the final limits.
				AxisRange range = DashboardParamHelpers.GetDisplayRange(log);
				bartempview.Min = DashboardParamHelpers.GetBarMin(bi, range);
				bartempview.Max = DashboardParamHelpers.GetBarMax(bi, range);
				bartempview.ShowPeak = bi.ShowPeak;
				SetupInstrumentSingleParamWidget(bartempview, bi);
				return AddJoypadToGrid(bartempview, rect, instrument, pagenum);
			}
			else if (instrument is XmlDashboardBarInstrument)
			{
				var bi = (XmlDashboardBarInstrument)instrument;
				var bartempview = new DashboardBarWidgetView(Activity)
				{
					BarOrientation = DashboardBarWidgetView.Orientation.Horizontal
				};
				var log = GetInstrumentParams(bi).SingleOrDefault();
				bartempview.Colors = DashboardParamHelpers.MergeBarColors(defcolors, bi.Colors);
				bartempview.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(bi, log);
				bartempview.UnitLabel.Text = DashboardParamHelpers.GetSingleParamUnit(bi, log);
				bartempview.ValueLabel.Text = "---";
				AxisRange range = DashboardParamHelpers.GetDisplayRange(log);
				bartempview.Min = DashboardParamHelpers.GetBarMin(bi, range);
				bartempview.Max = DashboardParamHelpers.GetBarMax(bi, range);
				bartempview.ShowPeak = bi.ShowPeak;
				SetupInstrumentSingleParamWidget(bartempview, bi);
				return AddJoypadToGrid(bartempview, rect, instrument, pagenum);
			}
			else if (instrument is XmlDashboardGaugeInstrument)
			{
				var gi = (XmlDashboardGaugeInstrument)instrument;
				var gaugetempview = new DashboardGaugeWidgetView(Activity);
				var log = GetInstrumentParams(gi).SingleOrDefault();
				gaugetempview.Colors = DashboardParamHelpers.MergeGaugeColors(defcolors, gi.Colors);
				gaugetempview.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(gi, log);
				gaugetempview.UnitLabel.Text = DashboardParamHelpers.GetSingleParamUnit(gi, log);
				gaugetempview.ValueLabel.Text = "---";
				AxisRange range = DashboardParamHelpers.GetDisplayRange(log);
				gaugetempview.Min = DashboardParamHelpers.GetGaugeMin(gi, range);
				gaugetempview.Max = DashboardParamHelpers.GetGaugeMax(gi, range);
				gaugetempview.ShowPeak = gi.ShowPeak;
				SetupInstrumentSingleParamWidget(gaugetempview, gi);
				return AddJoypadToGrid(gaugetempview, rect, instrument, pagenum);
			}
			else if (instrument is XmlDashboardChartInstrument)
			{
				var ci = (XmlDashboardChartInstrument)instrument;
				var charttempview = new DashboardChartWidgetView(Activity);
				// Charts take the full parameter list instead of a single entry, and the title is
				// built from all of them.
				var logs = GetInstrumentParams(ci);
				charttempview.Colors = DashboardParamHelpers.MergeChartColors(defcolors, ci.Colors);
				charttempview.NameLabel.Text = DashboardParamHelpers.GetInstrumentTitle(ci, logs);
				// A missing limit becomes NaN. For example, Min unset and Max 100 gives Min NaN
				// and Max 100.
				charttempview.Min = ci.Min ?? float.NaN;
				charttempview.Max = ci.Max ?? float.NaN;
				// TimeSpan is read as seconds, so 30 gives a 30-second window.
				charttempview.TimeSpanX = TimeSpan.FromSeconds(ci.TimeSpan);
				charttempview.LineThickness = ci.LineThickness;
				// Channels are added in the order the file lists them.
				foreach (var chan in ci.Channels)
				{
					charttempview.AddChannel(HexColorConverter.ParseColor(chan.Color, ThemeColors.HighlightColor));
				}
				return AddJoypadToGrid(charttempview, rect, instrument, pagenum);
			}
			else if (instrument is XmlDashboardTextDigInstrument)
			{
				var tdi = (XmlDashboardTextDigInstrument)instrument;
				var ti = new DashboardTextWidgetView(Activity);
				var log = GetInstrumentParams(tdi).SingleOrDefault();
				ti.Colors = DashboardParamHelpers.MergeTextDigColors(defcolors, tdi.Colors);
				ti.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(tdi, log);
				ti.ValueLabel.Text = "---";
				return AddJoypadToGrid(ti, rect, instrument, pagenum);
			}
			else if (instrument is XmlDashboardLedInstrument)
			{
				var ledInstrument = instrument as XmlDashboardLedInstrument;
				var ledWidgetView = new DashboardLedWidgetView(Activity);
				var log = GetInstrumentParams(ledInstrument).SingleOrDefault();
				ledWidgetView.Colors = DashboardParamHelpers.MergeLedColors(defcolors, ledInstrument.Colors);
				ledWidgetView.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(ledInstrument, log);
				// Color.ParseColor throws on a string it cannot parse, so one bad state colour
				// stops the whole widget from being built.
				ledWidgetView.StateColors = (from s in ledInstrument.StateColors select Color.ParseColor(s)).ToArray();
				return AddJoypadToGrid(ledWidgetView, rect, instrument, pagenum);
			}
			else if (instrument is XmlDashboardStartStopButtonWidget)
			{
				var widgetView = new DashboardButtonWidgetView(Activity)
				{
					Text = "Start/Stop",
					BackgroundTintList = GetStartStopButtonTextColor((XmlDashboardStartStopButtonWidget)instrument)
				};
				// The check is strictly greater than Lollipop, so Lollipop devices keep the
				// default text colour.
				if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
					widgetView.TextColor = Android.Graphics.Color.White;
				// Clicking this button runs RecordBackStart, while the add-mark button below uses
				// RecordBackEnd instead.
				widgetView.Click += RecordBackStart;
				return AddJoypadToGrid(widgetView, rect, instrument, pagenum);
			}
			else if (instrument is XmlDashboardAddMarkButtonWidget)
			{
				var widgetView = new DashboardButtonWidgetView(Activity)
				{
					Text = "Add mark",
					BackgroundTintList = GetAddMarkButtonTextColor((XmlDashboardAddMarkButtonWidget)instrument)
				};
				if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
					widgetView.TextColor = Android.Graphics.Color.White;
				widgetView.Click += RecordBackEnd;
				return AddJoypadToGrid(widgetView, rect, instrument, pagenum);
			}
			// Reached by any instrument type not matched above.
			throw new Exception("No DashboardWidgetView returned");
		}
	}
}

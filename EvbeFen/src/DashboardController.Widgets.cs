/*
 * Builds and tears down the dashboard's views inside DashboardLayout: a grid view and an image
 * view per page, one view per configured instrument, and the header hint whose content depends on
 * how the current screen bounds compare with screenBounds. CreateWidget picks a view type from the
 * instrument's runtime type and fills in its labels, colours and ranges. It then hands the view to
 * AddToCanvas, which places it in page coordinates, lays a joypad over it and records both in
 * widgetEntries and bindingsByJoypad. Page slots in gridViews and PageImages are filled by the
 * Create methods and cleared to null by the matching Remove methods.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using EvbeFen.Logging;
using DrareTo;
using static Android.Views.View;

internal partial class DashboardController : LocationLoggerBase<BlockWriter>, IDashboardHost
{
  void UpdateOrientationLayout()
  {
    var rect = GetScreenBounds();
    bool showToggle;
    // Same width and height as screenBounds means the expanded state, so the toggle row is hidden.
    // Swapped dimensions mean the screen was rotated. For example, with screenBounds 1080x1920 and
    // current bounds 1920x1080, the second branch runs.
    if (rect.Width() == screenBounds.Width() && rect.Height() == screenBounds.Height())
    {
      isExpanded = true;
      showToggle = false;
    }
    else if (rect.Width() == screenBounds.Height() && rect.Height() == screenBounds.Width())
    {
      isExpanded = false;
      // In Landscape the hint points left and offers the right side as the alternative; in any
      // other orientation the sides are reversed.
      var isLandscape = Dashboard.ScreenOrientation == EditMode.Landscape;
      HeaderIcon.SetImageResource(isLandscape ? Resource.Drawable.buttonArrowLeft : Resource.Drawable.buttonArrowRight);
      var side1 = isLandscape ? "left" : "right";
      var side2 = isLandscape ? "right" : "left";
      TitleText.Text = "Tap here to show the " + side1 + " joypad.\n\nThis joypad can be displayed on the " + side2 + " instead if you prefer.";
      showToggle = true;
    }
    else
    {
      // Any bounds that neither match nor swap screenBounds fall here and still show the toggle,
      // with a fixed icon and text.
      isExpanded = false;
      HeaderIcon.SetImageResource(2131165378);
      TitleText.Text = StringTable.GetString(85015);
      showToggle = true;
    }
    // Gone rather than Invisible, so the hidden row takes no layout space.
    RootLayout.Visibility = showToggle ? ViewStates.Visible : ViewStates.Gone;
  }

  void CreateGridView(int index)
  {
    var rect = GetPageRect(index);
    // Invisible keeps the grid in the layout while not compact, so it keeps its size and position
    // for when it becomes visible.
    var gridView = new DashboardGridView(Activity)
    {
      Interval = ToPixels(DefaultInterval),
      Visibility = IsCompact ? ViewStates.Visible : ViewStates.Invisible
    };
    // The slot is filled before the view is added; RemoveGridView later relies on this slot to
    // find the view.
    gridViews[index] = gridView;
    ApplyLayoutParams(gridView, rect);
    DashboardLayout.AddView(gridView);
  }

  void RemoveGridView(int index)
  {
    DashboardLayout.RemoveView(gridViews[index]);
    // The slot is cleared so the removed view is no longer reachable through gridViews.
    gridViews[index] = null;
  }

  void CreateImageView(int index)
  {
    var rect = GetPageRect(index);
    var imageView = new ImageView(Activity);
    PageImages[index] = imageView;
    ApplyLayoutParams(imageView, rect);
    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
    DashboardLayout.AddView(imageView);
  }

  void RemoveImageView(int index)
  {
    DashboardLayout.RemoveView(PageImages[index]);
    // Cleared the same way as the grid slot after the view is detached.
    PageImages[index] = null;
  }

  /// <summary>
  /// The first matching `as` cast decides the view type, so the order of the checks matters. Data
  /// matching none of the listed types throws. Every branch ends in AddToCanvas, so the returned
  /// entry is already registered.
  /// </summary>
  WidgetEntry CreateWidget(PositionedWidget data, int viewIndex, DashboardColors globalColors)
  {
    var rect = GetWidgetRect(data);
    var textWidgetData = data as TextInstrument;
    if (textWidgetData != null)
    {
      var textWidget = new DashboardTextWidgetView(Activity);
      // SingleOrDefault yields null when the instrument has no parameter and throws if it has more
      // than one. The helpers below therefore receive null in the empty case.
      var pidInfo = GetParamsOf(textWidgetData).SingleOrDefault();

      DashboardColors2.ApplyTextWidgetColors(textWidget, textWidgetData.Colors, globalColors, CurrentTheme);
      textWidget.NameLabel.Text = LogParamHelpers.GetDisplayTitle(textWidgetData, pidInfo);
      textWidget.UnitLabel.Text = LogParamHelpers.GetDisplayUnit(textWidgetData, pidInfo);
      // Shown as "--" until the first value arrives.
      textWidget.ValueLabel.Text = "--";
      ApplyThresholds(textWidget, textWidgetData);

      return AddToCanvas(textWidget, rect, data, viewIndex);
    }

    var standardBarWidget = data as VerticalBarInstrument;
    if (standardBarWidget != null)
    {
      var barWidget = new DashboardBarWidgetView(Activity) { BarOrientation = DashboardBarWidgetView.Orientation.Vertical };
      var pidInfo = GetParamsOf(standardBarWidget).SingleOrDefault();

      DashboardColors2.ApplyBarWidgetColors(barWidget, standardBarWidget.Colors, globalColors, CurrentTheme);
      barWidget.NameLabel.Text = LogParamHelpers.GetDisplayTitle(standardBarWidget, pidInfo);
      barWidget.UnitLabel.Text = LogParamHelpers.GetDisplayUnit(standardBarWidget, pidInfo);
      barWidget.ValueLabel.Text = "--";
      // The bar range comes from the instrument's own settings together with the parameter's
      // default range. The vertical and horizontal branches differ only in BarOrientation.
      var pidRestrictions = LogParamHelpers.GetDefaultRange(pidInfo);
      barWidget.Min = LogParamHelpers.GetBarMin(standardBarWidget, pidRestrictions);
      barWidget.Max = LogParamHelpers.GetBarMax(standardBarWidget, pidRestrictions);
      barWidget.ShowPeak = standardBarWidget.ShowPeak;
      ApplyThresholds(barWidget, standardBarWidget);

      return AddToCanvas(barWidget, rect, data, viewIndex);
    }

    var horizontalBarWidget = data as DashboardBarInstrument;
    if (horizontalBarWidget != null)
    {
      var barWidget = new DashboardBarWidgetView(Activity) { BarOrientation = DashboardBarWidgetView.Orientation.Horizontal };
      var pidInfo = GetParamsOf(horizontalBarWidget).SingleOrDefault();

      DashboardColors2.ApplyBarWidgetColors(barWidget, horizontalBarWidget.Colors, globalColors, CurrentTheme);
      barWidget.NameLabel.Text = LogParamHelpers.GetDisplayTitle(horizontalBarWidget, pidInfo);
      barWidget.UnitLabel.Text = LogParamHelpers.GetDisplayUnit(horizontalBarWidget, pidInfo);
      barWidget.ValueLabel.Text = "--";
      var pidRestrictions = LogParamHelpers.GetDefaultRange(pidInfo);
      barWidget.Min = LogParamHelpers.GetBarMin(horizontalBarWidget, pidRestrictions);
      barWidget.Max = LogParamHelpers.GetBarMax(horizontalBarWidget, pidRestrictions);
      barWidget.ShowPeak = horizontalBarWidget.ShowPeak;
      ApplyThresholds(barWidget, horizontalBarWidget);

      return AddToCanvas(barWidget, rect, data, viewIndex);
    }

    var gaugeWidget = data as GaugeInstrument;
    if (gaugeWidget != null)
    {
      var guageWidgetView = new DashboardGaugeWidgetView(Activity);
      var pidInfo = GetParamsOf(gaugeWidget).SingleOrDefault();

      DashboardColors2.ApplyGaugeWidgetColors(guageWidgetView, gaugeWidget.Colors, globalColors, CurrentTheme);
      guageWidgetView.NameLabel.Text = LogParamHelpers.GetDisplayTitle(gaugeWidget, pidInfo);
      guageWidgetView.UnitLabel.Text = LogParamHelpers.GetDisplayUnit(gaugeWidget, pidInfo);
      guageWidgetView.ValueLabel.Text = "--";
      var pidRestrictions = LogParamHelpers.GetDefaultRange(pidInfo);
      // Gauges take their limits from the Dial helpers rather than the Bar ones.
      guageWidgetView.Min = LogParamHelpers.GetDialMin(gaugeWidget, pidRestrictions);
      guageWidgetView.Max = LogParamHelpers.GetDialMax(gaugeWidget, pidRestrictions);
      guageWidgetView.ShowPeak = gaugeWidget.ShowPeak;
      ApplyThresholds(guageWidgetView, gaugeWidget);

      return AddToCanvas(guageWidgetView, rect, data, viewIndex);
    }

    var chartWidgetData = data as DashboardChartInstrument;
    if (chartWidgetData != null)
    {
      var chartWidgetView = new DashboardChartWidgetView(Activity);
      // Charts keep the full parameter sequence because they can plot several channels.
      var pidInfo = GetParamsOf(chartWidgetData);

      DashboardColors2.ApplyChartWidgetColors(chartWidgetView, chartWidgetData.Colors, globalColors, CurrentTheme);
      chartWidgetView.NameLabel.Text = LogParamHelpers.GetWidgetTitle(chartWidgetData, pidInfo);
      // A missing Min or Max becomes NaN rather than a number.
      chartWidgetView.Min = chartWidgetData.Min ?? float.NaN;
      chartWidgetView.Max = chartWidgetData.Max ?? float.NaN;
      // TimeSpan is read as seconds; for example, 30 gives a 30-second x axis.
      chartWidgetView.TimeSpanX = TimeSpan.FromSeconds(chartWidgetData.TimeSpan);
      chartWidgetView.LineThickness = chartWidgetData.LineThickness;

      // One channel per configured entry, added in order. A colour that does not parse falls back
      // to the theme's default line colour.
      foreach (var channel in chartWidgetData.Channels)
        chartWidgetView.AddChannel(DashboardColors2.ParseColor(channel.Color, CurrentTheme.DefaultLineColor));

      return AddToCanvas(chartWidgetView, rect, data, viewIndex);
    }

    var textDigWidget = data as TextDigInstrument;
    if (textDigWidget != null)
    {
      var textWidget = new DashboardTextWidgetView(Activity);

      var pidInfo = GetParamsOf(textDigWidget).SingleOrDefault();

      // Unlike the plain text widget, this one uses the secondary colour set and gets no unit
      // label or thresholds.
      DashboardColors2.ApplySecondaryTextWidgetColors(textWidget, textDigWidget.Colors, globalColors, CurrentTheme);
      textWidget.NameLabel.Text = LogParamHelpers.GetDisplayTitle(textDigWidget, pidInfo);
      textWidget.ValueLabel.Text = "--";

      return AddToCanvas(textWidget, rect, data, viewIndex);
    }

    var ledWidgetData = data as LedInstrument;
    if (ledWidgetData != null)
    {
      var ledWidgetView = new DashboardLedWidgetView(Activity);
      var pidInfo = GetParamsOf(ledWidgetData).SingleOrDefault();

      DashboardColors2.ApplyLedWidgetColors(ledWidgetView, ledWidgetData.Colors, globalColors, CurrentTheme);
      ledWidgetView.NameLabel.Text = LogParamHelpers.GetDisplayTitle(ledWidgetData, pidInfo);
      // Color.ParseColor throws on a string it cannot parse, which aborts building this widget.
      ledWidgetView.StateColors = ledWidgetData.StateColors.Select(colorString => Color.ParseColor(colorString)).ToArray();

      return AddToCanvas(ledWidgetView, rect, data, viewIndex);
    }

    var startStopButton = data as StartStopButtonWidget;
    if (startStopButton != null)
    {
      var buttonWidget = new DashboardButtonWidgetView(Activity) { Text = StringTable.GetString(111193) };

      DashboardColors2.ApplyButtonWidgetColors(buttonWidget, startStopButton.Colors, globalColors, CurrentTheme);
      // The start/stop button is wired to OnConfirmClicked.
      buttonWidget.Click += OnConfirmClicked;

      return AddToCanvas(buttonWidget, rect, data, viewIndex);
    }

    var addMarkButton = data as DashboardAddMarkButtonWidget;
    if (addMarkButton != null)
    {
      var buttonWidget = new DashboardButtonWidgetView(Activity) { Text = StringTable.GetString(111245) };
      DashboardColors2.ApplyButtonWidgetStateColors(buttonWidget, addMarkButton.Colors, globalColors, CurrentTheme);
      // The add-mark button is wired to OnResetClicked, and its colours come from the state-colour
      // variant.
      buttonWidget.Click += OnResetClicked;

      return AddToCanvas(buttonWidget, rect, data, viewIndex);
    }

    throw new Exception("Unable to build widget");
  }

  /// <summary>
  /// Used only for the text, bar and gauge views, the single-parameter kinds. Both the value and
  /// the type of each threshold are copied.
  /// </summary>
  void ApplyThresholds(DashboardInstrumentSingleParamWidgetView widget, Instrument widgetData)
  {
    widget.ThresholdHigh = widgetData.ThresholdHigh.Value;
    widget.ThresholdLow = widgetData.ThresholdLow.Value;
    widget.ThresholdHighType = widgetData.ThresholdHigh.Type;
    widget.ThresholdLowType = widgetData.ThresholdLow.Type;
  }

  WidgetEntry AddToCanvas(View widget, Rect gridPosition, PositionedWidget data, int viewIndex)
  {
    var relativeRect = GetPageRect(viewIndex);
    var rect = gridPosition;
    // Widget rectangles are relative to their page, so they are shifted by the page's top-left
    // corner. For example, a widget at (10,20) on a page starting at (1080,0) lands at (1090,20).
    rect.Offset(relativeRect.Left, relativeRect.Top);
    ApplyLayoutParams(widget, rect);
    DashboardLayout.AddView(widget);

    // The joypad covers the same rectangle and is added after the widget, so by default drawing
    // order it sits on top. Its sizes go through ToPixels, and only label widgets allow resizing.
    var joypadView = new DashboardJoypadView(Activity)
    {
      MinSize = ToPixels(120),
      CornerPadsSize = ToPixels(50),
      Delegate = this,
      Visibility = IsCompact ? ViewStates.Visible : ViewStates.Invisible,
      AllowResizing = IsLabelWidget(data)
    };
    ApplyLayoutParams(joypadView, rect);
    DashboardLayout.AddView(joypadView);

    var entry = new WidgetEntry();
    entry.View = widget;
    entry.PageIndex = viewIndex;
    entry.Joypad = joypadView;
    entry.Control = data;
    widgetEntries.Add(entry);
    // Keyed by joypad so that callbacks arriving through Delegate = this can find the widget and
    // instrument behind the joypad that raised them.
    bindingsByJoypad.Add(joypadView, entry);
    return entry;
  }
}

/*
 * Helpers that resolve how a dashboard widget is shown: its title, unit, scale bounds and colours,
 * with explicit widget settings taking priority over parameter data or dashboard-wide defaults. It
 * also matches the widgets' parameter references against logged parameter blocks, keeps only the
 * parameters a dashboard needs, and runs them through the unit converter. Default scale ranges are
 * guessed from a parameter's name and display unit when the widget gives none. All methods are
 * static and stateless, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeFen.Logging;
using EvbeFen.Units;

internal static class LogParamHelpers
{
    /// <summary>
    /// A non-null Title wins, even an empty one. Otherwise the text depends on how many references
    /// the group holds: more than one gives a fixed label, exactly one non-null gives that
    /// reference's name, and none or a single null entry gives "Unspecified".
    /// </summary>
    public static string GetWidgetTitle(Widget2 dashboardGroup, LogParam[] logParameters)
    {
        string title = dashboardGroup.Title;
        if (title != null)
        {
            return title;
        }
        ParamReference[] array = dashboardGroup.Parameters;
        if (array.Length > 1)
        {
            return "Multiple Parameters";
        }
        if (array.Length == 1 && array[0] != null)
        {
            return array[0].Name;
        }
        return "Unspecified";
    }

    /// <summary>
    /// Unlike the group title above, an empty widget title counts as missing here. The fallback
    /// chain is widget title, then parameter name, then "N/A", and a null parameter skips straight
    /// to "N/A".
    /// </summary>
    public static string GetDisplayTitle(Instrument widget, LogParam parameter)
    {
        string title = widget.Title;
        if (string.IsNullOrEmpty(title))
        {
            title = ((parameter != null) ? parameter.Name : null);
            if (string.IsNullOrEmpty(title))
            {
                title = "N/A";
            }
        }
        return title;
    }

    /// <summary>
    /// Only null counts as missing here, so an empty unit string set on the widget is returned
    /// as-is rather than replaced.
    /// </summary>
    public static string GetDisplayUnit(Instrument widget, LogParam parameter)
    {
        string unit = widget.Unit;
        if (unit == null)
        {
            unit = ((parameter != null) ? parameter.DisplayUnitString : null);
            if (unit == null)
            {
                unit = "N/A";
            }
        }
        return unit;
    }

    /// <summary>
    /// The widget's own bound overrides the estimated range. GetValueOrDefault is reached only
    /// after HasValue is true, so it returns the configured value. The other three bound getters
    /// below follow the same rule.
    /// </summary>
    public static float GetBarMin(DashboardBarInstrument widget, Estimate range)
    {
        float? minimum = widget.Min;
        if (!minimum.HasValue)
        {
            return range.Min;
        }
        return minimum.GetValueOrDefault();
    }

    public static float GetBarMax(DashboardBarInstrument widget, Estimate range)
    {
        float? maximum = widget.Max;
        if (!maximum.HasValue)
        {
            return range.Max;
        }
        return maximum.GetValueOrDefault();
    }

    public static float GetDialMin(GaugeInstrument widget, Estimate range)
    {
        float? minimum = widget.Min;
        if (!minimum.HasValue)
        {
            return range.Min;
        }
        return minimum.GetValueOrDefault();
    }

    public static float GetDialMax(GaugeInstrument widget, Estimate range)
    {
        float? maximum = widget.Max;
        if (!maximum.HasValue)
        {
            return range.Max;
        }
        return maximum.GetValueOrDefault();
    }

    /// <summary>
    /// Each field takes the widget's style value when set and the dashboard-wide colour when null.
    /// The result is a new object, and neither input is changed.
    /// </summary>
    public static TextColors MergeTextStyle(DashboardColors colors, TextColors style)
    {
        return new TextColors
        {
            NormalTitleText = (style.NormalTitleText ?? colors.NormalTitleText),
            NormalValueText = (style.NormalValueText ?? colors.NormalValueText),
            NormalUnitText = (style.NormalUnitText ?? colors.NormalUnitText),
            Alarm = (style.Alarm ?? colors.Alarm),
            WarmingUp = (style.WarmingUp ?? colors.WarmingUp)
        };
    }

    public static BarInstrumentColors MergeBarStyle(DashboardColors colors, BarInstrumentColors style)
    {
        return new BarInstrumentColors
        {
            NormalTitleText = (style.NormalTitleText ?? colors.NormalTitleText),
            NormalValueText = (style.NormalValueText ?? colors.NormalValueText),
            NormalUnitText = (style.NormalUnitText ?? colors.NormalUnitText),
            NormalBarTrack = (style.NormalBarTrack ?? colors.NormalBarTrack),
            NormalBarFill = (style.NormalBarFill ?? colors.NormalBarFill),
            Alarm = (style.Alarm ?? colors.Alarm),
            WarmingUp = (style.WarmingUp ?? colors.WarmingUp)
        };
    }

    public static GaugeColors MergeGaugeStyle(DashboardColors colors, GaugeColors style)
    {
        return new GaugeColors
        {
            NormalTitleText = (style.NormalTitleText ?? colors.NormalTitleText),
            NormalValueText = (style.NormalValueText ?? colors.NormalValueText),
            NormalUnitText = (style.NormalUnitText ?? colors.NormalUnitText),
            NormalBarTrack = (style.NormalBarTrack ?? colors.NormalBarTrack),
            NormalBarFill = (style.NormalBarFill ?? colors.NormalBarFill),
            Alarm = (style.Alarm ?? colors.Alarm),
            WarmingUp = (style.WarmingUp ?? colors.WarmingUp)
        };
    }

    public static ChartColors MergeChartStyle(DashboardColors colors, ChartColors style)
    {
        return new ChartColors
        {
            NormalTitleText = (style.NormalTitleText ?? colors.NormalTitleText),
            ChartAreaBackground = (style.ChartAreaBackground ?? colors.ChartAreaBackground),
            ChartAxes = (style.ChartAxes ?? colors.ChartAxes)
        };
    }

    /// <summary>
    /// Only the title and value colours are carried over, so any other TextColors fields in the
    /// result keep their defaults.
    /// </summary>
    public static TextColors MergeValueStyle(DashboardColors colors, TextDigColors style)
    {
        return new TextColors
        {
            NormalTitleText = (style.NormalTitleText ?? colors.NormalTitleText),
            NormalValueText = (style.NormalValueText ?? colors.NormalValueText)
        };
    }

    public static LedColors MergeTitleStyle(DashboardColors colors, LedColors style)
    {
        return new LedColors
        {
            NormalTitleText = (style.NormalTitleText ?? colors.NormalTitleText)
        };
    }

    /// <summary>
    /// Rules are tried top to bottom, and the first match wins. A null parameter gets the generic
    /// fallback range.
    /// </summary>
    public static Estimate GetDefaultRange(LogParam parameter)
    {
        Estimate result = new Estimate(0f, 100f, 70f);
        if (parameter == null)
        {
            return result;
        }
        // Digital parameters are scaled by their state count n, giving Estimate(0, n-1, n<2 ? 0 :
        // 1). For example, three states give (0, 2, 1), and a single state gives (0, 0, 0).
        if (parameter is DigitalLogParam digitalLogParam)
        {
            int num = digitalLogParam.States.Length;
            int num2 = (num < 2) ? 0 : 1;
            return new Estimate(0f, num - 1, num2);
        }
        // The name is lowercased so the prefix checks ignore case. The unit string is compared
        // as-is in the name-based rules.
        string text = parameter.Name.ToLower();
        string displayUnitString = parameter.DisplayUnitString;
        if (text.StartsWith("boost accel compensation", StringComparison.InvariantCulture) || text.StartsWith("decel fuel cut slip", StringComparison.InvariantCulture))
        {
            return new Estimate(1f, 4f, 1f);
        }
        if (text.ToLower().Contains("fuel type percentage") && displayUnitString == "%")
        {
            return new Estimate(0f, 5f, 1f);
        }
        // When the unit matches neither string, these name rules fall through to the unit-only
        // checks below. For example, "water temperature" with unit "cal" fails the case-sensitive
        // "CAL" test here, then matches the case-insensitive CAL rule and gets (0, 500, 50).
        if (text.StartsWith("exhaust gas temperature", StringComparison.InvariantCulture))
        {
            if (displayUnitString == "CAL")
            {
                return new Estimate(0f, 120f, 80f);
            }
            if (displayUnitString == "FAR")
            {
                return new Estimate(32f, 248f, 176f);
            }
        }
        if (text.StartsWith("water temperature", StringComparison.InvariantCulture))
        {
            if (displayUnitString == "CAL")
            {
                return new Estimate(0f, 200f, 90f);
            }
            if (displayUnitString == "FAR")
            {
                return new Estimate(32f, 392f, 194f);
            }
        }
        if (text.StartsWith("air temperature", StringComparison.InvariantCulture))
        {
            if (displayUnitString == "CAL")
            {
                return new Estimate(0f, 40f, 25f);
            }
            if (displayUnitString == "FAR")
            {
                return new Estimate(32f, 104f, 77f);
            }
        }
        if (text.StartsWith("fuel temperature", StringComparison.InvariantCulture))
        {
            if (displayUnitString == "CAL")
            {
                return new Estimate(0f, 60f, 30f);
            }
            if (displayUnitString == "FAR")
            {
                return new Estimate(32f, 140f, 86f);
            }
        }
        if (text.StartsWith("knock advance", StringComparison.InvariantCulture))
        {
            return new Estimate(1f, 6f, 2f);
        }
        if (text.StartsWith("phase angle", StringComparison.InvariantCulture))
        {
            return new Estimate(-45f, 45f, 8f);
        }
        if (text.StartsWith("cylinder injection advance", StringComparison.InvariantCulture))
        {
            return new Estimate(0f, 15f, 12f);
        }
        if (text.StartsWith("injector control", StringComparison.InvariantCulture))
        {
            if (displayUnitString == "CA")
            {
                return new Estimate(1f, 2.5f, 1.2f);
            }
        }
        // From here on, only the display unit is checked, and all comparisons ignore case. RPM
        // matches any unit ending in it, while the others need an exact match.
        if (displayUnitString.EndsWith("RPM", StringComparison.OrdinalIgnoreCase))
        {
            return new Estimate(0f, 8000f, 1200f);
        }
        if (displayUnitString.Equals("mph", StringComparison.OrdinalIgnoreCase))
        {
            return new Estimate(0f, 29.4f, 14.7f);
        }
        if (displayUnitString.Equals("kPa", StringComparison.OrdinalIgnoreCase))
        {
            return new Estimate(0f, 100f, 20f);
        }
        if (displayUnitString.Equals("PSI", StringComparison.OrdinalIgnoreCase))
        {
            return new Estimate(0f, 250f, 80f);
        }
        if (displayUnitString.Equals("FAR", StringComparison.OrdinalIgnoreCase))
        {
            return new Estimate(0f, 160f, 50f);
        }
        if (displayUnitString.Equals("CAL", StringComparison.OrdinalIgnoreCase))
        {
            return new Estimate(0f, 500f, 50f);
        }
        if (displayUnitString.Equals("Deg", StringComparison.OrdinalIgnoreCase))
        {
            return new Estimate(0f, 1f, 0.2f);
        }
        return result;
    }

    /// <summary>
    /// Produces one range per parameter in input order, so the results can be indexed alongside the
    /// parameters.
    /// </summary>
    public static Estimate[] ToValueRanges(IEnumerable<LogParam> parameters)
    {
        return parameters.Select(GetDefaultRange).ToArray();
    }

    /// <summary>
    /// Blocks whose header targets a different ECU type are skipped without looking at their
    /// parameters. The first block and parameter that match win, so a later duplicate is never
    /// returned. Null comes back when nothing matches or the reference is null.
    /// </summary>
    public static LogParam FindParamInGroups(IEnumerable<ParamBlock> parametersByCommandSet, ParamReference parameter)
    {
        if (parameter == null)
        {
            return null;
        }
        foreach (ParamBlock item in parametersByCommandSet)
        {
            if (item.Header.TargetEcuType != parameter.EcuType)
            {
                continue;
            }
            LogParam[] commandSetParameters = item.Parameters;
            foreach (LogParam logParam in commandSetParameters)
            {
                if (parameter.MatchesLogParam(logParam))
                {
                    return logParam;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The null guard means a missing parameter yields null without calling the converter.
    /// </summary>
    public static LogParam ConvertParam(LogParam parameter, UnitSettings units)
    {
        if (parameter == null)
        {
            return null;
        }
        return UnitConverter.ConvertLogParam(parameter, units);
    }

    /// <summary>
    /// The block lookup result is handed straight to the converter.
    /// </summary>
    public static LogParam ConvertParamForGroups(IEnumerable<ParamBlock> parametersByCommandSet, ParamReference parameter, UnitSettings units)
    {
        if (parameter == null)
        {
            return null;
        }
        return UnitConverter.ConvertLogParam(FindParamInGroups(parametersByCommandSet, parameter), units);
    }

    /// <summary>
    /// Output has one entry per reference, in the same order, and a null reference yields a null
    /// entry.
    /// </summary>
    public static LogParam[] ConvertParams(IEnumerable<ParamBlock> parametersByCommandSet, IEnumerable<ParamReference> parameters, UnitSettings units)
    {
        return parameters.Select((ParamReference parameter) => ConvertParamForGroups(parametersByCommandSet, parameter, units)).ToArray();
    }

    /// <summary>
    /// Each block is rebuilt with its original header and only the parameters the dashboard uses.
    /// Blocks left empty are dropped, and block order is kept.
    /// </summary>
    public static ParamBlock[] FilterGroupsByConfig(IEnumerable<ParamBlock> parametersByCommandSet, DashboardFile requestedCommandSets)
    {
        List<ParamBlock> list = new List<ParamBlock>();
        foreach (ParamBlock item in parametersByCommandSet)
        {
            EcuInfo2 header = item.Header;
            // The filter runs once per parameter and may scan every page and widget of the
            // dashboard each time.
            LogParam[] array = item.Parameters.Where((LogParam logParam) => ShouldUseParameter(logParam, requestedCommandSets)).ToArray();
            if (array.Length != 0)
            {
                list.Add(new ParamBlock(header, array));
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Keys are the original parameters and values their converted counterparts.
    /// </summary>
    public static IReadOnlyDictionary<LogParam, LogParam> BuildConversionMap(IEnumerable<ParamBlock> parametersByCommandSet, UnitSettings units)
    {
        Dictionary<LogParam, LogParam> dictionary = new Dictionary<LogParam, LogParam>();
        foreach (ParamBlock item3 in parametersByCommandSet)
        {
            LogParam[] commandSetParameters = item3.Parameters;
            foreach (LogParam logParam in commandSetParameters)
            {
                // Dictionary.Add throws if the same parameter, by its equality, appears twice
                // across the blocks.
                dictionary.Add(logParam, UnitConverter.ConvertLogParam(logParam, units));
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Comparisons are strict, so a value equal to a threshold does not trigger. With a high
    /// threshold of 100, a value of 100 gives false and 100.5 gives true. The value must be set,
    /// Type must be 0, and FlashScreen must be on for either side to count. The high threshold is
    /// tested first.
    /// </summary>
    public static bool IsThresholdExceeded(Instrument gaugeWidget, float value)
    {
        if (gaugeWidget.ThresholdHigh.Value.HasValue && value > gaugeWidget.ThresholdHigh.Value && gaugeWidget.ThresholdHigh.Type == 0 && gaugeWidget.ThresholdHigh.FlashScreen)
        {
            return true;
        }
        if (gaugeWidget.ThresholdLow.Value.HasValue && value < gaugeWidget.ThresholdLow.Value && gaugeWidget.ThresholdLow.Type == 0 && gaugeWidget.ThresholdLow.FlashScreen)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A parameter is kept if the logging settings ask for extra parameters and it is logged by
    /// default. Otherwise it is kept only when some reference in any Widget2 on any page matches
    /// it.
    /// </summary>
    private static bool ShouldUseParameter(LogParam parameter, DashboardFile requestedCommandSets)
    {
        if (requestedCommandSets.Logging.ShouldLogExtraParams && parameter.LogByDefault)
        {
            return true;
        }
        DashboardPage[] pages = requestedCommandSets.Pages;
        foreach (DashboardPage dashboardPage in pages)
        {
            PositionedWidget[] widgets = dashboardPage.Widgets;
            foreach (PositionedWidget dashboardWidget in widgets)
            {
                // Other widget types are not checked here, so parameters shown only by them are
                // not matched by this scan.
                if (dashboardWidget is Widget2 dashboardSingleValueWidget)
                {
                    ParamReference[] parameters = dashboardSingleValueWidget.Parameters;
                    foreach (ParamReference dashboardLogParameter in parameters)
                    {
                        // Null references in a widget's list are skipped rather than matched.
                        if (dashboardLogParameter != null && dashboardLogParameter.MatchesLogParam(parameter))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns one colour name per state, in the same order as the states.
    /// </summary>
    public static string[] BuildStateLabels(DigitalState[] digitalStates, string stateOffColour, string stateOnColour)
    {
        string[] array = new string[digitalStates.Length];
        // A two-state parameter with a state named "N/A" (any case) is treated as off/on: the N/A
        // state gets the off colour and the other gets the on colour. If both are named N/A, both
        // get the off colour.
        if (digitalStates.Length == 2 && digitalStates.Any((DigitalState s) => s.Name.Equals("N/A", StringComparison.OrdinalIgnoreCase)))
        {
            for (int i = 0; i < digitalStates.Length; i++)
            {
                array[i] = ((!digitalStates[i].Name.Equals("N/A", StringComparison.OrdinalIgnoreCase)) ? stateOnColour : stateOffColour);
            }
        }
        else
        {
            // Other state sets cycle through a fixed five-colour palette by index. For example,
            // seven states get blue, yellow, purple, gray, orange, blue, yellow.
            string[] array2 = new string[5] { "blue", "yellow", "purple", "gray", "orange" };
            for (int j = 0; j < digitalStates.Length; j++)
            {
                array[j] = array2[j % array2.Length];
            }
        }
        return array;
    }
}

/*
 * Supplies what dashboard instruments need to draw: title and unit text, numeric axis ranges and
 * merged colors. Each value comes from the instrument's own XML setting if it has one, then from
 * log parameter data, then from resource strings or fixed defaults. Parameter references in the
 * dashboard file are matched against log messages of the same ECU type and then passed through
 * unit-settings conversion. FilterParamSets trims messages down to the parameters that some
 * instrument references. Every method is static and returns a newly built result, so no state is
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;
using EvbeFen.Dashboards;
using EvbeFen.Units;

static class DashboardParamHelpers
{
    /// <summary>
    /// Picks the title in this order: the explicit Title, then one resource string when there is
    /// more than one param ref, then the single ref's Name, and finally another resource string. An
    /// empty ParamRefs array and a one-element array holding null both reach that last fallback.
    /// logParams is never read.
    /// </summary>
    public static string GetInstrumentTitle(XmlDashboardInstrument instrument, LogParam[] logParams)
    {
        if (instrument.Title != null)
        {
            return instrument.Title;
        }

        XmlLogParamRef[] paramRefs;
        // The array is read once into a local so that the length checks and the indexing below all
        // work on the same array.
        if ((paramRefs = instrument.ParamRefs).Length > 1)
        {
            return ResourceText.GetString(839663);
        }

        if (paramRefs.Length == 1 && paramRefs[0] != null)
        {
            return paramRefs[0].Name;
        }

        return ResourceText.GetString(839647);
    }

    /// <summary>
    /// An instrument Title that is set but empty is not null, so it is returned as is. A null
    /// logParam with no Title goes straight to the resource fallback.
    /// </summary>
    public static string GetSingleParamTitle(XmlDashboardSingleParamInstrument instrument, LogParam logParam)
    {
        string text = instrument.Title;
        if (text == null && (text = ((logParam != null) ? logParam.Name : null)) == null)
        {
            text = ResourceText.GetString(839635);
        }
        return text;
    }

    /// <summary>
    /// Works like GetSingleParamTitle, using Unit, then the parameter's DisplayUnitString, then a
    /// resource string.
    /// </summary>
    public static string GetSingleParamUnit(XmlDashboardSingleParamInstrument instrument, LogParam logParam)
    {
        string text = instrument.Unit;
        if (text == null && (text = ((logParam != null) ? logParam.DisplayUnitString : null)) == null)
        {
            text = ResourceText.GetString(839639);
        }
        return text;
    }

    /// <summary>
    /// An explicit XML Min takes priority over the computed range. For example, Min null with
    /// range.Minimum 0 gives 0, while Min 10 gives 10.
    /// </summary>
    public static float GetBarMin(XmlDashboardBarInstrument instrument, AxisRange range)
    {
        return instrument.Min ?? range.Minimum;
    }

    /// <summary>
    /// An explicit XML Max takes priority over range.Maximum.
    /// </summary>
    public static float GetBarMax(XmlDashboardBarInstrument instrument, AxisRange range)
    {
        return instrument.Max ?? range.Maximum;
    }

    /// <summary>
    /// Follows the same rule as GetBarMin, but for gauges.
    /// </summary>
    public static float GetGaugeMin(XmlDashboardGaugeInstrument instrument, AxisRange range)
    {
        return instrument.Min ?? range.Minimum;
    }

    /// <summary>
    /// Follows the same rule as GetBarMax, but for gauges.
    /// </summary>
    public static float GetGaugeMax(XmlDashboardGaugeInstrument instrument, AxisRange range)
    {
        return instrument.Max ?? range.Maximum;
    }

    /// <summary>
    /// Each color comes from the instrument if it is non-null and from the dashboard defaults
    /// otherwise. The result is a new object and neither input is changed. Both arguments are
    /// dereferenced, so neither may be null.
    /// </summary>
    public static XmlDashboardTextInstrumentColors MergeTextColors(XmlDashboardColors defaults, XmlDashboardTextInstrumentColors colors)
    {
        return new XmlDashboardTextInstrumentColors
        {
            NormalTitleText = (colors.NormalTitleText ?? defaults.NormalTitleText),
            NormalValueText = (colors.NormalValueText ?? defaults.NormalValueText),
            NormalUnitText = (colors.NormalUnitText ?? defaults.NormalUnitText),
            Alarm = (colors.Alarm ?? defaults.Alarm),
            WarmingUp = (colors.WarmingUp ?? defaults.WarmingUp)
        };
    }

    /// <summary>
    /// Uses the same per-property fallback as MergeTextColors and adds the bar track and fill
    /// colors.
    /// </summary>
    public static XmlDashboardBarInstrumentColors MergeBarColors(XmlDashboardColors defaults, XmlDashboardBarInstrumentColors colors)
    {
        return new XmlDashboardBarInstrumentColors
        {
            NormalTitleText = (colors.NormalTitleText ?? defaults.NormalTitleText),
            NormalValueText = (colors.NormalValueText ?? defaults.NormalValueText),
            NormalUnitText = (colors.NormalUnitText ?? defaults.NormalUnitText),
            NormalBarTrack = (colors.NormalBarTrack ?? defaults.NormalBarTrack),
            NormalBarFill = (colors.NormalBarFill ?? defaults.NormalBarFill),
            Alarm = (colors.Alarm ?? defaults.Alarm),
            WarmingUp = (colors.WarmingUp ?? defaults.WarmingUp)
        };
    }

    /// <summary>
    /// Uses the same per-property fallback as MergeBarColors, applied to gauge colors.
    /// </summary>
    public static XmlDashboardGaugeInstrumentColors MergeGaugeColors(XmlDashboardColors defaults, XmlDashboardGaugeInstrumentColors colors)
    {
        return new XmlDashboardGaugeInstrumentColors
        {
            NormalTitleText = (colors.NormalTitleText ?? defaults.NormalTitleText),
            NormalValueText = (colors.NormalValueText ?? defaults.NormalValueText),
            NormalUnitText = (colors.NormalUnitText ?? defaults.NormalUnitText),
            NormalBarTrack = (colors.NormalBarTrack ?? defaults.NormalBarTrack),
            NormalBarFill = (colors.NormalBarFill ?? defaults.NormalBarFill),
            Alarm = (colors.Alarm ?? defaults.Alarm),
            WarmingUp = (colors.WarmingUp ?? defaults.WarmingUp)
        };
    }

    /// <summary>
    /// Only title text, chart area background and axes are carried over into the new object.
    /// </summary>
    public static XmlDashboardChartInstrumentColors MergeChartColors(XmlDashboardColors defaults, XmlDashboardChartInstrumentColors colors)
    {
        return new XmlDashboardChartInstrumentColors
        {
            NormalTitleText = (colors.NormalTitleText ?? defaults.NormalTitleText),
            ChartAreaBackground = (colors.ChartAreaBackground ?? defaults.ChartAreaBackground),
            ChartAxes = (colors.ChartAxes ?? defaults.ChartAxes)
        };
    }

    /// <summary>
    /// The result is a plain text-colors object that holds only the title and value colors. Its
    /// unit, alarm and warming-up colors are left unset.
    /// </summary>
    public static XmlDashboardTextInstrumentColors MergeTextDigColors(XmlDashboardColors defaults, XmlDashboardTextDigInstrumentColors colors)
    {
        return new XmlDashboardTextInstrumentColors
        {
            NormalTitleText = (colors.NormalTitleText ?? defaults.NormalTitleText),
            NormalValueText = (colors.NormalValueText ?? defaults.NormalValueText)
        };
    }

    /// <summary>
    /// Only the title text color is merged.
    /// </summary>
    public static XmlDashboardLedInstrumentColors MergeLedColors(XmlDashboardColors defaults, XmlDashboardLedInstrumentColors colors)
    {
        return new XmlDashboardLedInstrumentColors
        {
            NormalTitleText = (colors.NormalTitleText ?? defaults.NormalTitleText)
        };
    }

    /// <summary>
    /// The checks run in a fixed order and the first match wins. First comes a null param, then
    /// digital params, then name-prefix rules (some of which also need a unit match), and last the
    /// unit-only rules. Anything left over gets the default.
    /// </summary>
    public static AxisRange GetDisplayRange(LogParam logParam)
    {
        // This range is returned both for a null param and when no rule below matches.
        AxisRange defaultRange = new AxisRange(0f, 100f, 70f);
        DigitalLogParam digitalLogParam;
        if (logParam == null)
        {
            return defaultRange;
        }

        if ((digitalLogParam = logParam as DigitalLogParam) != null)
        {
            int num = digitalLogParam.States.Length;
            // The range spans the state indexes. For example, 3 states give (0, 2, 1), while 1
            // state gives (0, 0, 0) because the third value is 1 only when there are at least two
            // states.
            return new AxisRange(0f, num - 1, (num >= 2) ? 1 : 0);
        }

        // The name is lowercased before the ordinal prefix checks, so a resource prefix containing
        // uppercase letters can never match. logParam.Name must be non-null.
        string text = logParam.Name.ToLower();
        string displayUnitString = logParam.DisplayUnitString;
        if (text.StartsWith(ResourceText.GetString(839627), StringComparison.Ordinal) || text.StartsWith(ResourceText.GetString(839619), StringComparison.Ordinal))
        {
            return new AxisRange(1f, 4f, 1f);
        }

        // The earlier ToLower has already been applied, so calling it again changes nothing.
        // Contains matches anywhere in the name, not only at the start, and this rule also needs
        // an exact unit match.
        if (text.ToLower().Contains(ResourceText.GetString(839600)) && displayUnitString == ResourceText.GetString(839593))
        {
            return new AxisRange(0f, 5f, 1f);
        }

        // In this group and the three that follow, the range depends on which of two unit strings
        // is shown. If the unit matches neither, control falls through to the later rules instead
        // of returning.
        if (text.StartsWith(ResourceText.GetString(839595), StringComparison.Ordinal))
        {
            if (displayUnitString == ResourceText.GetString(839583))
            {
                return new AxisRange(0f, 120f, 80f);
            }

            if (displayUnitString == ResourceText.GetString(839571))
            {
                return new AxisRange(32f, 248f, 176f);
            }
        }

        if (text.StartsWith(ResourceText.GetString(839575), StringComparison.Ordinal))
        {
            if (displayUnitString == ResourceText.GetString(839583))
            {
                return new AxisRange(0f, 200f, 90f);
            }

            if (displayUnitString == ResourceText.GetString(839571))
            {
                return new AxisRange(32f, 392f, 194f);
            }
        }

        if (text.StartsWith(ResourceText.GetString(839559), StringComparison.Ordinal))
        {
            if (displayUnitString == ResourceText.GetString(839583))
            {
                return new AxisRange(0f, 40f, 25f);
            }

            if (displayUnitString == ResourceText.GetString(839571))
            {
                return new AxisRange(32f, 104f, 77f);
            }
        }

        if (text.StartsWith(ResourceText.GetString(839532), StringComparison.Ordinal))
        {
            if (displayUnitString == ResourceText.GetString(839583))
            {
                return new AxisRange(0f, 60f, 30f);
            }

            if (displayUnitString == ResourceText.GetString(839571))
            {
                return new AxisRange(32f, 140f, 86f);
            }
        }

        if (text.StartsWith(ResourceText.GetString(839509), StringComparison.Ordinal))
        {
            return new AxisRange(1f, 6f, 2f);
        }

        if (text.StartsWith(ResourceText.GetString(839496), StringComparison.Ordinal))
        {
            return new AxisRange(-45f, 45f, 8f);
        }

        if (text.StartsWith(ResourceText.GetString(839480), StringComparison.Ordinal))
        {
            return new AxisRange(0f, 15f, 12f);
        }

        if (text.StartsWith(ResourceText.GetString(839464), StringComparison.Ordinal) && displayUnitString == ResourceText.GetString(839470))
        {
            return new AxisRange(1f, 2.5f, 1.2f);
        }

        // The unit rules compare ignoring case. Because EndsWith is tested first, a unit ending in
        // this resource string returns (0, 100, 20) even if it would also equal a later one.
        // DisplayUnitString must be non-null here, since methods are called on it, while the ==
        // comparisons above accept null.
        if (displayUnitString.EndsWith(ResourceText.GetString(839458), StringComparison.OrdinalIgnoreCase))
        {
            return new AxisRange(0f, 100f, 20f);
        }

        if (displayUnitString.Equals(ResourceText.GetString(839460), StringComparison.OrdinalIgnoreCase))
        {
            return new AxisRange(0f, 29.4f, 14.7f);
        }

        if (displayUnitString.Equals(ResourceText.GetString(839448), StringComparison.OrdinalIgnoreCase))
        {
            return new AxisRange(0f, 8000f, 1200f);
        }

        if (displayUnitString.Equals(ResourceText.GetString(839452), StringComparison.OrdinalIgnoreCase))
        {
            return new AxisRange(0f, 250f, 80f);
        }

        if (displayUnitString.Equals(ResourceText.GetString(839443), StringComparison.OrdinalIgnoreCase))
        {
            return new AxisRange(0f, 160f, 50f);
        }

        if (displayUnitString.Equals(ResourceText.GetString(839447), StringComparison.OrdinalIgnoreCase))
        {
            return new AxisRange(0f, 500f, 50f);
        }

        if (displayUnitString.Equals(ResourceText.GetString(839432), StringComparison.OrdinalIgnoreCase))
        {
            return new AxisRange(0f, 1f, 0.2f);
        }

        return defaultRange;
    }

    /// <summary>
    /// Maps each parameter in order, so the output index matches the input index. Null entries get
    /// the default range.
    /// </summary>
    public static AxisRange[] ToDisplayRanges(IEnumerable<LogParam> logParams)
    {
        return logParams.Select(logParam => DashboardParamHelpers.GetDisplayRange(logParam)).ToArray();
    }

    /// <summary>
    /// Does a linear search. Messages whose header EcuType differs from the ref's are skipped
    /// entirely. The first parameter the ref matches, in enumeration order, is returned, and null
    /// is returned when nothing matches or paramRef is null.
    /// </summary>
    public static LogParam FindLogParam(IEnumerable<LogMessage> messages, XmlLogParamRef paramRef)
    {
        if (paramRef == null)
        {
            return null;
        }

        foreach (LogMessage current in messages)
        {
            if (current.Header.EcuType != paramRef.EcuType)
            {
                continue;
            }

            LogParam[] parameters = current.Parameters;
            for (int i = 0; i < parameters.Length; i++)
            {
                LogParam logParam = parameters[i];
                if (paramRef.MatchesLogParam(logParam))
                {
                    return logParam;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A null parameter is returned as null. Any other parameter gets the unit-settings conversion.
    /// </summary>
    public static LogParam ConvertLogParam(LogParam logParam, UnitSettings unitSettings)
    {
        if (logParam == null)
        {
            return null;
        }

        return UnitSettingsConverter.ApplyUnitSettings(logParam, unitSettings);
    }

    /// <summary>
    /// A null paramRef returns null before any lookup takes place. Otherwise the parameter found by
    /// FindLogParam is converted with the given unit settings.
    /// </summary>
    public static LogParam ResolveLogParam(IEnumerable<LogMessage> messages, XmlLogParamRef paramRef, UnitSettings unitSettings)
    {
        if (paramRef == null)
        {
            return null;
        }

        return UnitSettingsConverter.ApplyUnitSettings(DashboardParamHelpers.FindLogParam(messages, paramRef), unitSettings);
    }

    /// <summary>
    /// The result is aligned by index with paramRefs. Unresolved refs leave null in their slot, so
    /// callers can pair each ref with its converted parameter by position.
    /// </summary>
    public static LogParam[] ResolveLogParams(IEnumerable<LogMessage> messages, IEnumerable<XmlLogParamRef> paramRefs, UnitSettings unitSettings)
    {
        return (from paramRef in paramRefs
        select DashboardParamHelpers.ResolveLogParam(messages, paramRef, unitSettings)).ToArray();
    }

    /// <summary>
    /// Builds new messages that keep the original header but only the parameters some instrument
    /// references. Messages left with no parameters are dropped. Each parameter is tested against
    /// every ref on every page.
    /// </summary>
    public static LogMessage[] FilterParamSets(IEnumerable<LogMessage> messages, XmlDashboardFile dashboardFile)
    {
        List<LogMessage> list = new List<LogMessage>();
        foreach (LogMessage item in messages)
        {
            EcuDefinition header = item.Header;
            LogParam[] array = item.Parameters.Where(logParam => DashboardParamHelpers.IsParamOnDashboard(logParam, dashboardFile)).ToArray();
            if (array.Length != 0)
            {
                list.Add(new LogMessage(header, array));
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// Keys are the original parameters and values are their converted forms. Dictionary.Add throws
    /// ArgumentException if the same parameter, by its equality, appears twice across the messages.
    /// </summary>
    public static IReadOnlyDictionary<LogParam, LogParam> BuildConversionMap(IEnumerable<LogMessage> messages, UnitSettings unitSettings)
    {
        Dictionary<LogParam, LogParam> dictionary = new Dictionary<LogParam, LogParam>();
        foreach (LogMessage item in messages)
        {
            LogParam[] parameters = item.Parameters;
            for (int i = 0; i < parameters.Length; i++)
            {
                LogParam logParam = parameters[i];
                dictionary.Add(logParam, UnitSettingsConverter.ApplyUnitSettings(logParam, unitSettings));
            }
        }

        return dictionary;
    }

    public static bool IsThresholdTriggered(XmlDashboardSingleParamInstrument instrument, float value)
    {
        // A high or low threshold flashes only when its value is set, its type is Alarm and
        // FlashScreen is on. The comparisons are strict, so a value equal to the threshold does
        // not trigger. High is checked before low, but either one returns true.
        if (instrument.ThresholdHigh.Value.HasValue && value > instrument.ThresholdHigh.Value.GetValueOrDefault() && instrument.ThresholdHigh.Type == DashboardThresholdType.Alarm && instrument.ThresholdHigh.FlashScreen)
        {
            return true;
        }

        if (instrument.ThresholdLow.Value.HasValue && value < instrument.ThresholdLow.Value.GetValueOrDefault() && instrument.ThresholdLow.Type == DashboardThresholdType.Alarm && instrument.ThresholdLow.FlashScreen)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Walks every page and widget. Widgets that are not instruments are skipped, as are null refs,
    /// and the method returns true at the first ref that matches.
    /// </summary>
    private static bool IsParamOnDashboard(LogParam logParam, XmlDashboardFile dashboardFile)
    {
        XmlDashboardPage[] pages = dashboardFile.Pages;
        foreach (XmlDashboardPage page in pages)
        {
            XmlDashboardWidget[] widgets = page.Widgets;
            for (int i = 0; i < widgets.Length; i++)
            {
                XmlDashboardInstrument instrument = widgets[i] as XmlDashboardInstrument;
                if (instrument == null)
                {
                    continue;
                }

                XmlLogParamRef[] paramRefs = instrument.ParamRefs;
                for (int j = 0; j < paramRefs.Length; j++)
                {
                    XmlLogParamRef paramRef = paramRefs[j];
                    if (paramRef != null && paramRef.MatchesLogParam(logParam))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The active/inactive naming applies only to two-state params where a state's name equals one
    /// resource string, compared ignoring case. In that case each state whose name equals a second
    /// resource string gets activeName, and the other gets inactiveName. All other params get
    /// palette entries by index.
    /// </summary>
    public static string[] MapDigitalStateNames(DigitalState[] states, string activeName, string inactiveName)
    {
        string[] array = new string[states.Length];
        if (states.Length == 2)
        {
            // Either of the two states can satisfy this check.
            bool hasBlankState = states.Any(state => state.Name.Equals(ResourceText.GetString(838883), StringComparison.OrdinalIgnoreCase));
            if (hasBlankState)
            {
                for (int i = 0; i < states.Length; i++)
                {
                    array[i] = (states[i].Name.Equals(ResourceText.GetString(839434), StringComparison.OrdinalIgnoreCase) ? activeName : inactiveName);
                }

                return array;
            }
        }

        string[] palette = new string[5]
        {
            ResourceText.GetString(839438),
            ResourceText.GetString(839431),
            ResourceText.GetString(838908),
            ResourceText.GetString(838901),
            ResourceText.GetString(838890)
        };
        // Entries repeat every five states. For example, with 7 states, indexes 5 and 6 reuse
        // entries 0 and 1.
        for (int num = 0; num < states.Length; num++)
        {
            array[num] = palette[num % palette.Length];
        }

        return array;
    }
}

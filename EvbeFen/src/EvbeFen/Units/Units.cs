/*
 * Converts logged analog parameters and single values between speed, pressure and temperature
 * units. UnitSettings picks default targets from the current culture and region. ConvertLogParam
 * reads a parameter's unit name with ParseUnit, maps it to a class with GetUnitClass, and picks
 * that class's target from the settings. It then hands off to ConvertAnalogParamUnits, which
 * rescales the multiplier, offset and decimals of a clone's Scaling. ConvertValue applies the same
 * factors to one number.
 */
using System;
using System.Globalization;
using EvbeFen.Logging;
using EvbeFen.Units;

namespace EvbeFen.Units
{
    /// <summary>
    /// Unknown is 0, so an unset or default Unit reads as Unknown; the other values are explicit,
    /// not in declaration order.
    /// </summary>
    public enum Unit { Kph = 1, Mph = 2, Bar = 5, Celsius = 3, Farenheit = 4, Psi = 6, HPa = 7, Unknown = 0 };
    public enum UnitClass { Speed, Pressure, Temperature }

    public class UnitSettings
    {
        public Unit SpeedUnit { get; set; }
        public Unit TemperatureUnit { get; set; }
        public Unit PressureUnit { get; set; }

        /// <summary>
        /// Speed and pressure follow whether the region is metric, but temperature follows only an
        /// exact "en-US" culture name, so a non-metric region under another culture gets mph and
        /// psi with Celsius.
        /// </summary>
        public UnitSettings()
        {
            var isRegionUS = (CultureInfo.CurrentCulture.Name == "en-US");
            var isRegionMetric = RegionInfo.CurrentRegion.IsMetric;

            SpeedUnit = isRegionMetric ? Unit.Kph : Unit.Mph;
            PressureUnit = isRegionMetric ? Unit.Bar : Unit.Psi;
            TemperatureUnit = isRegionUS ? Unit.Farenheit : Unit.Celsius;
        }
    }
}

internal static class UnitConverter
{
    /// <summary>
    /// Anything that is not an AnalogLogParam, or whose unit name ParseUnit does not recognise,
    /// comes back as the same instance, unconverted.
    /// </summary>
    public static LogParam ConvertLogParam (LogParam lp, UnitSettings unitSettings)
    {
        if (!(lp is AnalogLogParam alp))
            return lp;

        var formulaUnits = ParseUnit(alp.Scaling.UnitName);
        if (formulaUnits == Unit.Unknown) // no units, e.g "Boost Map Set"
            return lp;

        var unitClass = GetUnitClass(formulaUnits);
        Unit targetUnit;
        switch (unitClass)
        {
            case UnitClass.Speed:
                targetUnit = unitSettings.SpeedUnit;
                break;
            case UnitClass.Pressure:
                targetUnit = unitSettings.PressureUnit;
                break;
            case UnitClass.Temperature:
                targetUnit = unitSettings.TemperatureUnit;
                break;
            default:
                throw new Exception("Unknown unit for ");
        }

        return ConvertAnalogParamUnits(alp, formulaUnits, targetUnit);
    }

    /// <summary>
    /// When the units already match, the input instance itself is returned rather than a clone.
    /// </summary>
    public static AnalogLogParam ConvertAnalogParamUnits(AnalogLogParam alp, Unit fromUnits, Unit toUnits)
    {
        if (fromUnits == toUnits)
            return alp;

        var clone = (AnalogLogParam)alp.Clone();
        // The new unit name is set before the factor is chosen, so an unsupported pair throws and
        // this clone is discarded.
        clone.Scaling.UnitName = GetUnitName(toUnits);

        var scaling = clone.Scaling;
        switch (fromUnits)
        {
            case Unit.Kph:
                if (toUnits == Unit.Mph)
                {
                    // Multiplier and offset are both scaled, so the displayed value
                    // raw*Multiplier+Offset scales the same way: a value of 100 km/h becomes about
                    // 62.14 mph.
                    scaling.Multiplier = scaling.Multiplier / 1.609344f;
                    scaling.Offset = scaling.Offset / 1.609344f;
                    return clone;
                }
                break;
            case Unit.Mph:
                if (toUnits == Unit.Kph)
                {
                    scaling.Multiplier = scaling.Multiplier * 1.609344f;
                    scaling.Offset = scaling.Offset * 1.609344f;
                    return clone;
                }
                break;
            case Unit.Celsius:
                if (toUnits == Unit.Farenheit)
                {
                    scaling.Multiplier = scaling.Multiplier * (9.0f / 5.0f);
                    // The offset takes the +32 shift while the multiplier only scales, which keeps
                    // the linear form: with Multiplier 1 and Offset -40, the result is 1.8 and
                    // -40*1.8+32 = -40.
                    scaling.Offset = scaling.Offset * (9.0f / 5.0f) + 32.0f;
                    return clone;
                }
                break;
            case Unit.Farenheit:
                if (toUnits == Unit.Celsius)
                {
                    scaling.Multiplier = scaling.Multiplier * (5.0f / 9.0f);
                    // -160/9 is -32*5/9, the shift of (F-32)*5/9; with Offset -40 this gives
                    // -22.22-17.78 = -40.
                    scaling.Offset = scaling.Offset * (5.0f / 9.0f) - 160.0f / 9.0f;
                    return clone;
                }
                break;
            case Unit.Bar:
                if (toUnits == Unit.Psi)
                {
                    scaling.Multiplier = scaling.Multiplier * 14.503774f;
                    scaling.Offset = scaling.Offset * 14.503774f;
                    // Psi values are about 14.5 times larger, so one fewer decimal is shown, but
                    // Decimals never drops below zero.
                    if (scaling.Decimals > 0)
                    {
                        scaling.Decimals -= 1;
                    }
                    return clone;
                } else if (toUnits == Unit.HPa)
                {
                    scaling.Multiplier = scaling.Multiplier * 1000f;
                    scaling.Offset = scaling.Offset * 1000f;
                    scaling.Decimals = 0;
                    return clone;
                }
                break;
            case Unit.Psi:
                if (toUnits == Unit.Bar)
                {
                    scaling.Multiplier = scaling.Multiplier / 14.503774f;
                    scaling.Offset = scaling.Offset / 14.503774f;
                    // Psi to bar adds one decimal, mirroring the drop on the bar to psi path.
                    scaling.Decimals = scaling.Decimals + 1;
                    return clone;
                } else if (toUnits == Unit.HPa)
                {
                    // Dividing by 0.014503774 multiplies by about 68.95, so 1 psi becomes about
                    // 68.95 hPa.
                    scaling.Multiplier = scaling.Multiplier / 0.014503774f;
                    scaling.Offset = scaling.Offset / 0.014503774f;
                    scaling.Decimals = 0;
                    return clone;
                }
                break;
            case Unit.HPa:
                if (toUnits == Unit.Bar)
                {
                    scaling.Multiplier = scaling.Multiplier / 1000.0f;
                    scaling.Offset = scaling.Offset / 1000.0f;
                    // The HPa branches set a fixed Decimals rather than adjusting the existing
                    // count: 2 for bar, 1 for psi, and 0 when converting into hPa.
                    scaling.Decimals = 2;
                    return clone;
                }
                else if (toUnits == Unit.Psi)
                {
                    scaling.Multiplier = scaling.Multiplier * 0.014503774f;
                    scaling.Offset = scaling.Offset * 0.014503774f;
                    scaling.Decimals = 1;
                    return clone;
                }
                break;
        }

        throw new Exception("Unsupported unit conversion");
    }

    /// <summary>
    /// Throws ArgumentException for Unknown or any value outside the seven listed units.
    /// </summary>
    public static UnitClass GetUnitClass(Unit u)
    {
        switch (u)
        {
            case Unit.Kph:
            case Unit.Mph:
                return UnitClass.Speed;

            case Unit.Bar:
            case Unit.Psi:
            case Unit.HPa:
                return UnitClass.Pressure;

            case Unit.Celsius:
            case Unit.Farenheit:
                return UnitClass.Temperature;
        }

        throw new ArgumentException("Unknown unit type", "u");
    }

    /// <summary>
    /// Of these names, only "km/h" is also accepted by ParseUnit; the others lack the trailing
    /// spaces ParseUnit's keys carry.
    /// </summary>
    public static string GetUnitName(Unit u)
    {
        switch (u)
        {
            case Unit.Kph:
                return "km/h";
            case Unit.Mph:
                return "mph";
            case Unit.Bar:
                return "bar";
            case Unit.Psi:
                return "psi";
            case Unit.HPa:
                return "hPa";
            case Unit.Celsius:
                return "°C";
            case Unit.Farenheit:
                return "°F";
        }

        throw new ArgumentException("Unknown unit type", "u");
    }

    /// <summary>
    /// Matching is exact and case-sensitive, including the trailing spaces in most keys: "mph "
    /// matches but "mph" returns Unknown, and the Celsius and Fahrenheit keys each need two
    /// trailing spaces.
    /// </summary>
    public static Unit ParseUnit(string u)
    {
        switch (u)
        {
            case "km/h":
            case "kph":
                return Unit.Kph;
            case "°C  ":
                return Unit.Celsius;
            case "°F  ":
                return Unit.Farenheit;
            case "mph ":
                return Unit.Mph;
            case "bar ":
                return Unit.Bar;
            case "psi ":
                return Unit.Psi;
            case "hPa ":
                return Unit.HPa;
        }

        return Unit.Unknown;
    }

    /// <summary>
    /// Uses the same factors as ConvertAnalogParamUnits but on one value, so no decimals are
    /// adjusted; unsupported pairs throw.
    /// </summary>
    public static float ConvertValue(float value, Unit from, Unit to)
    {
        if (from == to)
            return value;

        switch (from)
        {
            case Unit.Kph:
                if (to == Unit.Mph)
                {
                    return value / 1.609344f;
                }
                break;
            case Unit.Mph:
                if (to == Unit.Kph)
                {
                    return value * 1.609344f;
                }
                break;
            case Unit.Celsius:
                if (to == Unit.Farenheit)
                {
                    return value * 9.0f / 5.0f + 32.0f;
                }
                break;
            case Unit.Farenheit:
                if (to == Unit.Celsius)
                {
                    // The 32 is removed before scaling, so 212 °F gives 180*5/9 = 100 °C.
                    return (value - 32.0f) * 5.0f / 9.0f;
                }
                break;
            case Unit.Bar:
                if (to == Unit.Psi)
                {
                    return value * 14.503774f;
                } else if (to == Unit.HPa)
                {
                    return value * 1000f;
                }
                break;
            case Unit.Psi:
                if (to == Unit.Bar)
                {
                    return value / 14.503774f;
                } else if (to == Unit.HPa)
                {
                    return value / 0.014503774f;
                }
                break;
            case Unit.HPa:
                if (to == Unit.Bar)
                {
                    return value / 1000f;
                }
                else if (to == Unit.Psi)
                {
                    return value * 0.014503774f;
                }
                break;
        }

        throw new Exception("Unsupported unit conversion");
    }

}

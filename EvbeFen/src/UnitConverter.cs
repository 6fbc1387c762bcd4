/*
 * Converts analog log parameter scalings and single float values between speed units (kph, mph),
 * pressure units (bar, psi, hPa) and temperature units (Celsius, Fahrenheit). ApplyUnitSettings
 * reads the scaling's unit name through ParseUnit, finds its class with GetUnitClass, and passes
 * the target unit that UnitSettings gives for that class to ConvertAnalogScaling.
 * ConvertAnalogScaling clones the parameter and rewrites the clone's unit name, multiplier, offset
 * and sometimes its decimal places. ConvertValue applies the same factors to one number. Both
 * conversion methods throw for a pair of different units that they do not list.
 */
#nullable enable

using System;

using EvbeFen.Logging;
using EvbeFen.Units;

internal static class UnitSettingsConverter
{
    /// <summary>
    /// Kilometres per mile. Going from kph to mph divides by it, so 100 kph becomes about 62.14
    /// mph.
    /// </summary>
    private const float KphToMphConversionRate = 1.609344f;

    /// <summary>
    /// Psi per bar. For example, 2 bar times this rate is about 29.01 psi.
    /// </summary>
    private const float BarToPsiConversionRate = 14.503774f;

    /// <summary>
    /// Psi per hPa. It is the bar rate divided by 1000, because 1 bar is 1000 hPa.
    /// </summary>
    private const float HpaToPsiConversionRate = 0.014503774f;

    /// <summary>
    /// Converts a log param's scaling to the unit chosen in the unit settings for its unit class
    /// </summary>
    public static LogParam ApplyUnitSettings(LogParam input, UnitSettings unitSettings)
    {
        // Only analog parameters carry a scaling, so any other kind of parameter is returned as
        // the same instance.
        if (input is not AnalogLogParam analogLogParam)
        {
            return input;
        }

        // Get the unit enum
        var unit = ParseUnit(analogLogParam.Scaling.UnitName);
        // A parameter whose unit name is not recognised is left unconverted.
        if (unit == Unit.Unknown)
        {
            return input;
        }

        // ParseUnit only returns Unknown or one of the seven listed units, and all seven map to a
        // class here, so the default branch is not reached from this path.
        switch (GetUnitClass(unit))
        {
            case UnitClass.Speed:
                // If the configured unit equals the parsed unit, the original instance comes back.
                // If the configured unit belongs to another class, ConvertAnalogScaling throws.
                return ConvertAnalogScaling(analogLogParam, unit, unitSettings.SpeedUnit);

            case UnitClass.Pressure:
                return ConvertAnalogScaling(analogLogParam, unit, unitSettings.PressureUnit);

            case UnitClass.Temperature:
                return ConvertAnalogScaling(analogLogParam, unit, unitSettings.TemperatureUnit);

            default:
                throw new Exception("Unexpected unit type");
        }
    }

    /// <summary>
    /// Convert a log param scaling structure from one unit to another
    /// </summary>
    public static AnalogLogParam ConvertAnalogScaling(AnalogLogParam logParam, Unit fromUnit, Unit toUnit)
    {
        // This path returns the original object, not a clone, so callers get a copy only when a
        // conversion actually happens.
        if (fromUnit == toUnit)
        {
            return logParam;
        }

        // Make a clone of this log field so we don't modify the original
        var newLogParam = (AnalogLogParam)logParam.Clone();

        // Switch the clone's scaling to the new unit
        var newScaling = newLogParam.Scaling;
        // The unit name is set before the pair is checked. For an unsupported pair the method
        // throws and the clone is discarded.
        newScaling.UnitName = GetUnitName(toUnit);

        // Convert from one unit to another
        switch (fromUnit)
        {
            // Speed conversions
            case Unit.Kph:
                switch (toUnit)
                {
                    case Unit.Mph:
                        // A value read as raw*m + o in kph becomes raw*(m/r) + o/r in mph, so both
                        // terms are divided by the rate.
                        newScaling.Multiplier /= KphToMphConversionRate;
                        newScaling.Offset /= KphToMphConversionRate;
                        return newLogParam;
                }

                break;

            case Unit.Mph:
                switch (toUnit)
                {
                    case Unit.Kph:
                        newScaling.Multiplier *= KphToMphConversionRate;
                        newScaling.Offset *= KphToMphConversionRate;
                        return newLogParam;
                }

                break;

            // Temperature conversions
            case Unit.Celsius:
                switch (toUnit)
                {
                    case Unit.Farenheit:
                        newScaling.Multiplier *= (9f / 5);
                        // Fahrenheit is C*9/5 + 32. For example, with m=0.5 and o=-40, raw 100
                        // reads 10°C. The new scaling is m=0.9 and o=-40, which gives 50°F.
                        newScaling.Offset = (newScaling.Offset * (9f / 5)) + 32;
                        return newLogParam;
                }

                break;

            case Unit.Farenheit:
                switch (toUnit)
                {
                    case Unit.Celsius:
                        newScaling.Multiplier *= (5f / 9f);
                        // This inverts the Fahrenheit formula as (F-32)*5/9, so the offset becomes
                        // o*5/9 minus about 17.78.
                        newScaling.Offset = (newScaling.Offset * (5f / 9f)) - 32 * (5f / 9f);
                        return newLogParam;
                }

                break;

            // Pressure conversions
            case Unit.Bar:
                switch (toUnit)
                {
                    case Unit.Psi:
                        newScaling.Multiplier *= BarToPsiConversionRate;
                        newScaling.Offset *= BarToPsiConversionRate;

                        // Reduce the decimal places in proportion to the conversion rate
                        if (newScaling.Decimals > 0)
                        {
                            // Psi readings are about 14.5 times larger than bar readings, so one
                            // fewer decimal place is kept, for example 2 becomes 1. The outer
                            // check already keeps the result at zero or above.
                            newScaling.Decimals = Math.Max(newScaling.Decimals - 1, 0);
                        }

                        return newLogParam;

                    case Unit.HPa:
                        // Because 1 bar is 1000 hPa, the result is shown as whole numbers.
                        newScaling.Multiplier *= 1000;
                        newScaling.Offset *= 1000;
                        newScaling.Decimals = 0;

                        return newLogParam;
                }

                break;

            case Unit.Psi:
                switch (toUnit)
                {
                    case Unit.Bar:
                        newScaling.Multiplier /= BarToPsiConversionRate;
                        newScaling.Offset /= BarToPsiConversionRate;

                        // Increase the decimal places in proportion to the conversion rate
                        newScaling.Decimals += 1;

                        // There is no upper limit here. A round trip bar to psi to bar turns 2
                        // decimals into 1 and back into 2, but turns 0 into 0 and then 1.
                        return newLogParam;

                    case Unit.HPa:
                        // Dividing by the hPa rate multiplies by about 68.95 hPa per psi.
                        newScaling.Multiplier /= HpaToPsiConversionRate;
                        newScaling.Offset /= HpaToPsiConversionRate;
                        newScaling.Decimals = 0;

                        return newLogParam;
                }

                break;

            case Unit.HPa:
                switch (toUnit)
                {
                    case Unit.Bar:
                        newScaling.Multiplier /= 1000;
                        newScaling.Offset /= 1000;
                        // The decimal places are set to a fixed value whatever they were before.
                        newScaling.Decimals = 2;

                        return newLogParam;

                    case Unit.Psi:
                        newScaling.Multiplier *= HpaToPsiConversionRate;
                        newScaling.Offset *= HpaToPsiConversionRate;
                        newScaling.Decimals = 1;

                        return newLogParam;
                }

                break;
        }

        // This is reached when the units differ and no listed pair matches, for example kph to
        // bar.
        throw new Exception(ResourceText.GetString(25492));
    }

    /// <summary>
    /// Unknown, and any value not listed, throws rather than returning a class.
    /// </summary>
    public static UnitClass GetUnitClass(Unit unit)
    {
        switch (unit)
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

            default:
                throw new ArgumentException(@"Unexpected unit", nameof(unit));
        }
    }

    /// <summary>
    /// These names become the converted scaling's UnitName.
    /// </summary>
    public static string GetUnitName(Unit unit)
    {
        switch (unit)
        {
            case Unit.Kph:
                return "kph";
            case Unit.Mph:
                return "mph";
            case Unit.Bar:
                return "bar";
            case Unit.Psi:
                return "psi";
            case Unit.HPa:
                return "hPa";
            case Unit.Celsius:
                return "degC";
            case Unit.Farenheit:
                return "degF";
            default:
                throw new ArgumentException(@"Unexpected unit", nameof(unit));
        }
    }

    public static Unit ParseUnit(string fromScalingUnitName)
    {
        // A resource text is compared first and also maps to Kph, ahead of the fixed names below.
        if (fromScalingUnitName == ResourceText.GetString(25404))
        {
            return Unit.Kph;
        }

        switch (fromScalingUnitName)
        {
            case "kph":
                return Unit.Kph;

            case "mph":
                return Unit.Mph;

            case "bar":
                return Unit.Bar;

            case "psi":
                return Unit.Psi;

            case "hPa":
                return Unit.HPa;

            // The temperature names accepted here use the degree sign, while GetUnitName writes
            // degC and degF. Those written names therefore parse as Unknown.
            case "°C":
                return Unit.Celsius;

            case "°F":
                return Unit.Farenheit;

            default:
                return Unit.Unknown;
        }
    }

    /// <summary>
    /// Converts a float value from one unit to another
    /// </summary>
    /// <param name="input">The value to convert</param>
    /// <param name="inputUnit">The unit of the input value</param>
    /// <param name="outputUnit">The output unit to convert to</param>
    public static float ConvertValue(float input, Unit inputUnit, Unit outputUnit)
    {
        // Equal units return the input unchanged. This also covers Unknown to Unknown.
        if (outputUnit == inputUnit)
        {
            return input;
        }

        switch (inputUnit)
        {
            // Temperatures
            case Unit.Celsius:
                switch (outputUnit)
                {
                    case Unit.Farenheit:
                        // For example, 100°C gives 212°F.
                        return (input * 9f / 5f) + 32;
                }

                break;
            case Unit.Farenheit:
                switch (outputUnit)
                {
                    case Unit.Celsius:
                        // For example, 212°F gives 100°C.
                        return (input - 32) * 5f / 9f;
                }

                break;

            // Speeds
            case Unit.Kph:
                switch (outputUnit)
                {
                    case Unit.Mph:
                        return input / KphToMphConversionRate;
                }

                break;
            case Unit.Mph:
                switch (outputUnit)
                {
                    case Unit.Kph:
                        return input * KphToMphConversionRate;
                }

                break;

            // Pressures
            case Unit.Bar:
                switch (outputUnit)
                {
                    case Unit.Psi:
                        return input * BarToPsiConversionRate;
                    case Unit.HPa:
                        return input * 1000;
                }

                break;

            case Unit.Psi:
                switch (outputUnit)
                {
                    case Unit.Bar:
                        return input / BarToPsiConversionRate;
                    case Unit.HPa:
                        // For example, 14.5 psi divided by the hPa rate is about 999.7 hPa.
                        return input / HpaToPsiConversionRate;
                }

                break;

            case Unit.HPa:
                switch (outputUnit)
                {
                    case Unit.Bar:
                        return input / 1000;
                    case Unit.Psi:
                        return input * HpaToPsiConversionRate;
                }

                break;
        }

        // Any other pair of different units throws, including any pair that involves Unknown.
        throw new Exception("Unknown configuration");
    }
}

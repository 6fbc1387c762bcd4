using System.Globalization;

namespace EvbeFen.Logging
{
    public class AnalogLogParam : LogParam
    {
        public AnalogScaling Scaling { get; set; }

        public override string DisplayUnitString
        {
            get { return Scaling?.UnitName ?? ""; }
        }

        public override float ScaleFromRawValue(byte[] data, int offset, Endian endian)
        {
            double raw = ReadRaw(data, offset, endian);
            if (Scaling.Invert)
                raw = 1 / raw;
            return (float)(raw * Scaling.Multiplier + Scaling.Offset);
        }

        public override byte[] ScaleToRawValue(float value, Endian endian)
        {
            double raw = (value - (double)Scaling.Offset) / Scaling.Multiplier;
            if (Scaling.Invert)
                raw = 1 / raw;
            return WriteRaw(raw, endian);
        }

        public override string GetDisplayString(float value)
        {
            return value.ToString("F" + Scaling.Decimals);
        }

        public override string GetCsvString(float value)
        {
            return value.ToString("F" + Scaling.Decimals, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The scaling is copied too, so a unit conversion of the clone leaves this param as it is.
        /// </summary>
        public override object Clone()
        {
            var clone = (AnalogLogParam)base.Clone();
            if (Scaling != null)
            {
                clone.Scaling = new AnalogScaling
                {
                    UnitName = Scaling.UnitName,
                    Offset = Scaling.Offset,
                    Multiplier = Scaling.Multiplier,
                    Invert = Scaling.Invert,
                    Decimals = Scaling.Decimals
                };
            }

            return clone;
        }
    }
}

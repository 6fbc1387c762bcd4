using System.Globalization;

namespace EvbeFen.Logging
{
    /// <summary>
    /// The value of a digital param is the index in States of the state whose Value equals the
    /// masked raw value, or NaN when none does.
    /// </summary>
    public class DigitalLogParam : LogParam
    {
        public uint Mask { get; set; }
        public DigitalState[] States { get; set; } = new DigitalState[0];

        public override string DisplayUnitString
        {
            get { return ""; }
        }

        public override float ScaleFromRawValue(byte[] data, int offset, Endian endian)
        {
            uint raw = (uint)(long)ReadRaw(data, offset, endian) & Mask;
            for (int i = 0; i < States.Length; i++)
            {
                if (States[i].Value == raw)
                    return i;
            }

            return float.NaN;
        }

        public override byte[] ScaleToRawValue(float value, Endian endian)
        {
            int index = float.IsNaN(value) ? -1 : (int)value;
            uint raw = index >= 0 && index < States.Length ? States[index].Value : 0;
            return WriteRaw(raw, endian);
        }

        public override string GetDisplayString(float value)
        {
            int index = float.IsNaN(value) ? -1 : (int)value;
            return index >= 0 && index < States.Length ? States[index].Name : value.ToString();
        }

        public override string GetCsvString(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

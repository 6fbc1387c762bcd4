using System;
using System.Globalization;

namespace EvbeFen.Logging
{
    /// <summary>
    /// One loggable ECU value: where and how it is read, and how its raw bytes become a value and
    /// text. Used as a dictionary key, so equality is by reference.
    /// </summary>
    public abstract class LogParam : ICloneable
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ReadMethod { get; set; }
        public uint ReadAddress { get; set; }
        public DataType DataType { get; set; }
        public bool LogByDefault { get; set; }
        public bool DebugOnly { get; set; }
        public ParamOrigin Origin { get; set; }
        public EcuType EcuType { get; set; }

        /// <summary>
        /// One-based byte in the SSM init string holding the support bit; -1 means none.
        /// </summary>
        public int SubaruInitStringByteNum { get; set; } = -1;
        public int SubaruInitStringBitIndex { get; set; }

        public int DataSize
        {
            get
            {
                switch (DataType)
                {
                    case DataType.UInt8:
                    case DataType.Int8:
                        return 1;
                    case DataType.UInt16:
                    case DataType.Int16:
                        return 2;
                    default:
                        return 4;
                }
            }
        }

        public abstract string DisplayUnitString { get; }

        public string CsvHeaderString
        {
            get { return string.IsNullOrEmpty(DisplayUnitString) ? Name : Name + " (" + DisplayUnitString + ")"; }
        }

        public abstract float ScaleFromRawValue(byte[] data, int offset, Endian endian);
        public abstract byte[] ScaleToRawValue(float value, Endian endian);
        public abstract string GetDisplayString(float value);
        public abstract string GetCsvString(float value);

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        protected double ReadRaw(byte[] data, int offset, Endian endian)
        {
            byte[] bytes = new byte[DataSize];
            Array.Copy(data, offset, bytes, 0, bytes.Length);
            if (endian == Endian.Big && BitConverter.IsLittleEndian || endian == Endian.Little && !BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            switch (DataType)
            {
                case DataType.UInt8: return bytes[0];
                case DataType.Int8: return (sbyte)bytes[0];
                case DataType.UInt16: return BitConverter.ToUInt16(bytes, 0);
                case DataType.Int16: return BitConverter.ToInt16(bytes, 0);
                case DataType.UInt32: return BitConverter.ToUInt32(bytes, 0);
                case DataType.Int32: return BitConverter.ToInt32(bytes, 0);
                default: return BitConverter.ToSingle(bytes, 0);
            }
        }

        /// <summary>
        /// Rounds to the raw type and clamps to its range; a float type keeps the value as it is.
        /// </summary>
        protected byte[] WriteRaw(double raw, Endian endian)
        {
            byte[] bytes;
            if (DataType == DataType.Float)
            {
                bytes = BitConverter.GetBytes((float)raw);
            }
            else
            {
                double value = double.IsNaN(raw) ? 0 : Math.Round(raw);
                switch (DataType)
                {
                    case DataType.UInt8: bytes = new[] { (byte)Math.Clamp(value, byte.MinValue, byte.MaxValue) }; break;
                    case DataType.Int8: bytes = new[] { (byte)(sbyte)Math.Clamp(value, sbyte.MinValue, sbyte.MaxValue) }; break;
                    case DataType.UInt16: bytes = BitConverter.GetBytes((ushort)Math.Clamp(value, ushort.MinValue, ushort.MaxValue)); break;
                    case DataType.Int16: bytes = BitConverter.GetBytes((short)Math.Clamp(value, short.MinValue, short.MaxValue)); break;
                    case DataType.UInt32: bytes = BitConverter.GetBytes((uint)Math.Clamp(value, uint.MinValue, uint.MaxValue)); break;
                    default: bytes = BitConverter.GetBytes((int)Math.Clamp(value, int.MinValue, int.MaxValue)); break;
                }
            }

            if (endian == Endian.Big && BitConverter.IsLittleEndian || endian == Endian.Little && !BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}

/*
 * Bundles the four settings of an 8-bit CRC (the polynomial, the Reversed flag, the initial value
 * and the final XOR value) into an immutable struct, with named presets exposed as static
 * properties.
 */
namespace EvbeFen.Checksums
{
  public struct Crc8Params
  {
    public readonly byte Polynomial { get; }
    
    public readonly bool Reversed { get; }
    
    public readonly byte InitValue { get; }
    
    public readonly byte XorOutValue { get; }
    
    /// <summary>
    /// Because the constructor is private, outside code gets values only from the presets or from
    /// default, which has every field zero or false.
    /// </summary>
    private Crc8Params(byte polynomial, bool reversed, byte initValue, byte xorOutValue)
    {
      Polynomial = polynomial;
      Reversed = reversed;
      InitValue = initValue;
      XorOutValue = xorOutValue;
    }
    
    /// <summary>
    /// Each preset property builds a new value on every read. byte.MaxValue and the literal 255 are
    /// the same value, and the polynomials are written in decimal.
    /// </summary>
    public static Crc8Params Autosar => new Crc8Params(47, false, 255, byte.MaxValue);
    
    public static Crc8Params Bluetooth => new Crc8Params(167, true, 0, 0);
    
    public static Crc8Params Cdma2000 => new Crc8Params(155, false, byte.MaxValue, 0);
    
    public static Crc8Params Darc => new Crc8Params(57, true, 0, 0);
    
    public static Crc8Params DvbS2 => new Crc8Params(213, false, 0, 0);
    
    /// <summary>
    /// Several presets share a polynomial and differ only in the flag, the initial value or the
    /// final value; GsmA, Hitag, MifareMad, SaeJ1850 and Tech3250 all use 29.
    /// </summary>
    public static Crc8Params GsmA => new Crc8Params(29, false, 0, 0);
    
    public static Crc8Params GsmB => new Crc8Params(73, false, 0, byte.MaxValue);
    
    public static Crc8Params Hitag => new Crc8Params(29, false, byte.MaxValue, 0);
    
    public static Crc8Params I4321 => new Crc8Params(7, false, 0, 85);
    
    public static Crc8Params Icode => new Crc8Params(253, false, 253, 0);
    
    public static Crc8Params Lte => new Crc8Params(155, false, 0, 0);
    
    public static Crc8Params MaximDow => new Crc8Params(49, true, 0, 0);

    public static Crc8Params MifareMad => new Crc8Params(29, false, 199, 0);
    
    public static Crc8Params Nrsc5 => new Crc8Params(49, false, byte.MaxValue, 0);
    
    public static Crc8Params OpenSafety => new Crc8Params(47, false, 0, 0);
    
    public static Crc8Params Rohc => new Crc8Params(7, true, byte.MaxValue, 0);
    
    public static Crc8Params SaeJ1850 => new Crc8Params(29, false, byte.MaxValue, byte.MaxValue);
    
    public static Crc8Params Smbus => new Crc8Params(7, false, 0, 0);
    
    public static Crc8Params Tech3250 => new Crc8Params(29, true, byte.MaxValue, 0);
    
    public static Crc8Params Wcdma => new Crc8Params(155, true, 0, 0);
  }
}

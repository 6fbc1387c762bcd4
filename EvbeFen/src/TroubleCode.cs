/*
 * Holds a diagnostic trouble code as a prefix plus number, with an optional suffix byte and check
 * digit. Constructors accept a 16-bit code, an explicit prefix and number, a 24-bit value with a
 * format selector, or five-character text, and fill the readonly fields through Decode, Unpack or
 * TryParse. ToString renders them with StringTable format strings.
 */
using System;
using System.Globalization;

internal struct TroubleCode
{
	/// <summary>
	/// ToString and TryParse index this array by the CodePrefix integer value, so its order must
	/// match the enum's.
	/// </summary>
	private static readonly char[] Letters = new char[] { 'B', 'C', 'P', 'U' };

	/// <summary>
	/// Set only by Unpack's format-1 path; ToString then prints the bare number with no letter.
	/// </summary>
	private readonly bool isRaw;
	private readonly CodePrefix prefix;
	private readonly uint number;
	private readonly byte? suffix;
	private readonly byte? checkDigit;

	public CodePrefix Prefix
	{
		get { return prefix; }
	}

	public uint Number
	{
		get { return number; }
	}

	public byte? Suffix
	{
		get { return suffix; }
	}

	public byte? CheckDigit
	{
		get { return checkDigit; }
	}

	public TroubleCode(ushort code, byte? checkDigit = default)
	{
		CodePrefix decodedPrefix;
		uint decodedNumber;
		isRaw = false;
		Decode(code, out decodedPrefix, out decodedNumber);
		prefix = decodedPrefix;
		number = decodedNumber;
		suffix = null;
		this.checkDigit = checkDigit;
	}

	public TroubleCode(CodePrefix prefix, ushort number, byte? checkDigit = default)
	{
		isRaw = false;
		this.prefix = prefix;
		this.number = number;
		suffix = null;
		this.checkDigit = checkDigit;
	}

	public TroubleCode(uint value, byte format, byte checkDigit)
	{
		CodePrefix unpackedPrefix;
		uint unpackedNumber;
		byte? unpackedSuffix;
		bool unpackedRaw;
		Unpack(value, format, out unpackedPrefix, out unpackedNumber, out unpackedSuffix, out unpackedRaw);
		prefix = unpackedPrefix;
		number = unpackedNumber;
		suffix = unpackedSuffix;
		isRaw = unpackedRaw;
		this.checkDigit = checkDigit;
	}

	public TroubleCode(string text)
	{
		CodePrefix parsedPrefix;
		uint parsedNumber;
		if (!TryParse(text, out parsedPrefix, out parsedNumber))
		{
			throw new ArgumentException(StringTable.GetString(75770), StringTable.GetString(75480));
		}
		isRaw = false;
		prefix = parsedPrefix;
		number = parsedNumber;
		suffix = null;
		checkDigit = null;
	}

	/// <summary>
	/// The top two bits pick the prefix and the low 14 bits give the number: 20000 falls in
	/// 16384–32767, so it becomes Chassis with number 20000 − 16384 = 3616.
	/// </summary>
	private static void Decode(ushort code, out CodePrefix prefix, out uint number)
	{
		if (code <= 16383)
		{
			prefix = CodePrefix.Powertrain;
			number = code;
			return;
		}
		if (code <= 32767)
		{
			prefix = CodePrefix.Chassis;
			number = (ushort)(code - 16384);
			return;
		}
		if (code <= 49151)
		{
			prefix = CodePrefix.Body;
			number = (ushort)(code - 32768);
			return;
		}
		prefix = CodePrefix.Network;
		number = (ushort)(code - 49152);
	}

	/// <summary>
	/// Value must fit 24 bits. Format 0 splits 0x123456 into code 0x1234 (Powertrain, 4660) and
	/// suffix 0x56; format 1 keeps the value as a raw number; other formats throw.
	/// </summary>
	private static void Unpack(uint value, byte format, out CodePrefix prefix, out uint number, out byte? suffix, out bool isRaw)
	{
		if ((value & 0xFF000000u) != 0u)
		{
			throw new ArgumentOutOfRangeException(StringTable.GetString(75146));
		}
		if (format == 0)
		{
			Decode((ushort)(value >> 8), out prefix, out number);
			isRaw = false;
			suffix = (byte)(value & 0xFFu);
			return;
		}
		if (format == 1)
		{
			prefix = CodePrefix.Raw;
			number = value;
			suffix = null;
			isRaw = true;
			return;
		}
		throw new ArgumentException(StringTable.GetString(75176), StringTable.GetString(75208));
	}

	public override string ToString()
	{
		if (isRaw)
		{
			return string.Format(StringTable.GetString(76791), Number);
		}
		char letter = Letters[(int)Prefix];
		string result = string.Format(StringTable.GetString(76405), letter, Number);
		byte? currentSuffix = Suffix;
		if (currentSuffix.HasValue)
		{
			result += string.Format(StringTable.GetString(76533), currentSuffix.Value);
		}
		return result;
	}

	/// <summary>
	/// Needs exactly five characters, a letter from Letters and four hex digits: "P0420" gives
	/// prefix index 2 and number 0x420 = 1056.
	/// </summary>
	private static bool TryParse(string text, out CodePrefix prefix, out uint number)
	{
		prefix = CodePrefix.Body;
		number = 0u;
		if (text.Length != 5)
		{
			return false;
		}
		int index = Array.IndexOf(Letters, text[0]);
		if (index == -1)
		{
			return false;
		}
		prefix = (CodePrefix)index;
		return uint.TryParse(text.Substring(1), NumberStyles.HexNumber, null, out number);
	}
}

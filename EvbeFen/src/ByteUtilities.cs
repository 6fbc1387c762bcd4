/*
 * Provides bit rotation for 32-, 16- and 8-bit values, conversion between bytes and hex text, and
 * a search for a byte pattern inside a larger array. The methods share no state and do not call
 * one another. Error messages, separators and format strings all come from StringTable.
 */
using System;
using System.Globalization;
using System.Text;

internal static class ByteUtilities
{
	/// <summary>
	/// Bits shifted out at the top come back in at the bottom; rotating 0x80000001 left by 1 gives
	/// 0x00000003.
	/// </summary>
	public static uint RotateLeft(uint value, int count)
	{
		return value << count | value >> 32 - count;
	}

	/// <summary>
	/// The ushort is widened to int for the shifts, and the cast back drops everything above bit
	/// 15; rotating 0x8001 left by 1 gives 0x10003 before the cast and 0x0003 after it.
	/// </summary>
	public static ushort RotateLeft(ushort value, int count)
	{
		return (ushort)((value << count) | (value >> 16 - (count)));
	}

	public static byte RotateLeft(byte value, int count)
	{
		return (byte)((value << count) | (value >> 8 - (count)));
	}

	public static uint RotateRight(uint value, int count)
	{
		return value >> count | value << 32 - count;
	}

	public static ushort RotateRight(ushort value, int count)
	{
		return (ushort)((value >> count) | (value << 16 - (count)));
	}

	public static byte RotateRight(byte value, int count)
	{
		return (byte)((value >> count) | (value << 8 - (count)));
	}

	/// <summary>
	/// A length of -1 means the whole array. A length larger than the array runs past its end and
	/// throws IndexOutOfRangeException.
	/// </summary>
	public static string BytesToHex(byte[] bytes, int length = -1)
	{
		if (bytes == null)
		{
			throw new ArgumentNullException(StringTable.GetString(13177));
		}
		if (length == -1)
		{
			length = bytes.Length;
		}
		StringBuilder stringBuilder = new StringBuilder();
		for (int index = 0; index < length; index++)
		{
			byte value = bytes[index];
			// The first byte is formatted with a different string from every later byte, and an
			// empty builder is how the first byte is recognised.
			if (stringBuilder.Length == 0)
			{
				stringBuilder.Append(string.Format(StringTable.GetString(13158), value));
			}
			else
			{
				stringBuilder.Append(string.Format(StringTable.GetString(13196), value));
			}
		}
		return stringBuilder.ToString();
	}

	public static byte[] HexToBytes(string hex)
	{
		if (hex == null)
		{
			throw new ArgumentNullException(StringTable.GetString(13274));
		}
		// Every occurrence of a StringTable string is removed before the length check, so only the
		// remaining characters must pair up. For example, "0aFF" becomes {0x0A, 0xFF}, and a pair
		// that is not hex makes byte.Parse throw FormatException.
		hex = hex.Replace(StringTable.GetString(13252), "");
		if (hex.Length % 2 != 0)
		{
			throw new ArgumentException(StringTable.GetString(13274));
		}
		byte[] array = new byte[hex.Length / 2];
		ReadOnlySpan<char> readOnlySpan = System.MemoryExtensions.AsSpan(hex);
		for (int index = 0; index < array.Length; index++)
		{
			array[index] = byte.Parse(readOnlySpan.Slice(2 * index, 2), NumberStyles.HexNumber, null);
		}
		return array;
	}

	public static string BytesToHex(ReadOnlySpan<byte> bytes)
	{
		StringBuilder stringBuilder = new StringBuilder();
		ReadOnlySpan<byte> readOnlySpan = bytes;
		for (int index = 0; index < readOnlySpan.Length; index++)
		{
			byte value = readOnlySpan[index];
			stringBuilder.Append(string.Format(StringTable.GetString(12861), value));
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Finds the first position at or after startIndex where the whole pattern matches, comparing
	/// byte by byte at each candidate position, and returns -1 if there is none.
	/// </summary>
	public static int IndexOfSequence(byte[] pattern, byte[] data, int startIndex = 0)
	{
		if (pattern == null)
		{
			throw new ArgumentNullException(StringTable.GetString(12905));
		}
		if (data == null)
		{
			throw new ArgumentNullException(StringTable.GetString(13038));
		}
		if (pattern.Length == 0)
		{
			throw new ArgumentException(StringTable.GetString(12607), StringTable.GetString(12905));
		}
		if (data.Length == 0)
		{
			throw new ArgumentException(StringTable.GetString(12607), StringTable.GetString(13038));
		}
		// A startIndex equal to data.Length passes this check and simply finds nothing.
		if (startIndex > data.Length)
		{
			throw new ArgumentOutOfRangeException(StringTable.GetString(12654));
		}
		int num = pattern.Length;
		// This is one past the last start position that still fits the whole pattern. With 10 data
		// bytes and a 3-byte pattern, end is 8, so positions 0 to 7 are tried. A pattern longer
		// than the data makes end zero or less, and the method returns -1.
		int end = data.Length - num + 1;
		for (int position = startIndex; position < end; position++)
		{
			int matched = 0;
			while (matched < num && data[position + matched] == pattern[matched])
			{
				matched++;
			}
			if (matched == num)
			{
				return position;
			}
		}
		return -1;
	}
}

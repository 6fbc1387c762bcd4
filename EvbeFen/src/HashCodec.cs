/*
 * Packs big-endian 16-bit words into a bit stream. Each word becomes a 17-bit literal (flag 0,
 * then the word), or a 7-bit back-reference (flag 1, then distance minus one) if the same word
 * occurred within the previous 64 words. Both encoders carry the pending byte and its bit count
 * through WriteBits and pad the last byte with zero bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Util;

internal static class HashCodec
{
	public static byte[] EncodeSimple(byte[] data)
	{
		List<byte> list = new List<byte>();
		byte current = 0;
		byte bitCount = 0;
		// Holds each word's latest 1-based index, so 0 means the word has not been seen; this is
		// why the loop starts at 1.
		int[] lastSeen = new int[65536];
		// A trailing odd byte is left unencoded.
		int wordCount = data.Length / 2;
		for (int index = 1; index <= wordCount; index++)
		{
			int position = 2 * (index - 1);
			ushort word = (ushort)(data[position] << 8 | data[position + 1]);
			int previous = lastSeen[word];
			// For example, a word at index 9 last seen at index 4 writes flag 1 then 4. Distances
			// over 64 would not fit in 6 bits.
			if (previous == 0 || index - previous > 64)
			{
				list.WriteBits(ref current, ref bitCount, 0, 1);
				list.WriteBits(ref current, ref bitCount, word, 16);
			}
			else
			{
				list.WriteBits(ref current, ref bitCount, 1, 1);
				list.WriteBits(ref current, ref bitCount, (ushort)(index - previous - 1), 6);
			}
			lastSeen[word] = index;
		}
		while (bitCount != 0)
		{
			list.WriteBits(ref current, ref bitCount, 0, 1);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Encodes the even-length slice starting at offset, stopping early near maxOutput. It reports
	/// the number of input bytes encoded through consumed.
	/// </summary>
	public static byte[] EncodeRange(byte[] data, int offset, int count, int maxOutput, out int consumed)
	{
		if (data == null)
		{
			throw new ArgumentNullException(ResourceText.GetString(5551));
		}
		if (count % 2 != 0)
		{
			throw new ArgumentException(ResourceText.GetString(5538), ResourceText.GetString(5518));
		}
		if (offset < 0 || offset > data.Length)
		{
			throw new ArgumentOutOfRangeException(ResourceText.GetString(5511));
		}
		if (offset + count > data.Length)
		{
			throw new ArgumentOutOfRangeException(ResourceText.GetString(5518));
		}
		if (maxOutput < 4)
		{
			throw new ArgumentOutOfRangeException(ResourceText.GetString(5491));
		}
		List<byte> list = new List<byte>();
		byte current = 0;
		byte bitCount = 0;
		int[] lastSeen = new int[65536];
		int wordCount = count / 2;
		int processed = 0;
		for (int index = 1; index <= wordCount; index++)
		{
			int position = offset + 2 * (index - 1);
			ushort word = (ushort)(data[position] << 8 | data[position + 1]);
			processed += 2;
			int previous = lastSeen[word];
			if (previous == 0 || index - previous > 64)
			{
				list.WriteBits(ref current, ref bitCount, 0, 1);
				list.WriteBits(ref current, ref bitCount, word, 16);
			}
			else
			{
				list.WriteBits(ref current, ref bitCount, 1, 1);
				list.WriteBits(ref current, ref bitCount, (ushort)(index - previous - 1), 6);
			}
			lastSeen[word] = index;
			// One token plus up to 7 pending bits and the final padding adds at most 3 bytes.
			// Stopping once Count plus 3 exceeds maxOutput therefore keeps the result within
			// maxOutput. The word just written is already counted in processed.
			if (list.Count + 3 > maxOutput)
			{
				break;
			}
		}
		while (bitCount != 0)
		{
			list.WriteBits(ref current, ref bitCount, 0, 1);
		}
		consumed = processed;
		return list.ToArray();
	}

	/// <summary>
	/// Left-aligns the low count bits of value and shifts them, most significant first, into
	/// current. It appends current to output whenever 8 bits are filled.
	/// </summary>
	private static void WriteBits(this List<byte> output, ref byte current, ref byte bitCount, ushort value, byte count)
	{
		value <<= 16 - count;
		while (count > 0)
		{
			count = (byte)(count - 1);
			current = (byte)(current << 1);
			if ((value & 32768) != 0)
			{
				current = (byte)(current | 1);
			}
			value <<= 1;
			bitCount = (byte)(bitCount + 1);
			if (bitCount == 8)
			{
				output.Add(current);
				bitCount = 0;
				current = 0;
			}
		}
	}
}

/*
 * Compresses bytes into an LZ-style bit stream. A literal is flag 1 plus 8 bits. A match is flag 0
 * plus a 10-bit window index plus one, then a 4-bit length minus two. Flag 0 followed by ten zero
 * bits ends the stream. FindLongestMatch searches the previous 1024 bytes, and BitWriter packs the
 * bits most significant first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;

internal static class LzCompressor
{
	public static byte[] Compress(byte[] data)
	{
		LzCompressor.BitWriter writer = new LzCompressor.BitWriter(8 * data.Length);
		int position = 0;
		while (position < data.Length)
		{
			ValueTuple<int, int> match = LzCompressor.FindLongestMatch(data, position);
			int offset = match.Item1;
			int length = match.Item2;
			if (offset < 0)
			{
				writer.WriteBits(1u, 1);
				writer.WriteBits((uint)data[position], 8);
				position++;
			}
			else
			{
				writer.WriteBits(0u, 1);
				// Stores the match start's position modulo 1024 plus one, not its distance. For
				// example, a 5-byte match starting at position 1030 writes 7 and 3.
				writer.WriteBits((uint)(offset + 1), 10);
				writer.WriteBits((uint)(length - 2), 4);
				position += length;
			}
		}
		writer.WriteBits(0u, 1);
		writer.WriteBits(0u, 10);
		return writer.ToBytes();
	}

	private static ValueTuple<int, int> FindLongestMatch(byte[] data, int position)
	{
		int bestOffset = -1;
		int bestLength = -1;
		int start = Math.Max(position - 1024, 0);
		byte first = data[position];
		for (int candidate = position - 1; candidate >= start; candidate--)
		{
			if (data[candidate] != first)
			{
				continue;
			}
			int length = LzCompressor.GetMatchLength(data, candidate, position, 17);
			// Requiring a strictly longer match keeps the nearest candidate when lengths tie.
			if (length <= bestLength)
			{
				continue;
			}
			// Index 1023 is skipped because 1023 plus one does not fit in 10 bits. It would wrap
			// to 0, which is reserved for the end marker.
			int windowIndex = candidate % 1024;
			if (windowIndex == 1023)
			{
				continue;
			}
			bestOffset = windowIndex;
			bestLength = length;
			if (bestLength == 17)
			{
				break;
			}
		}
		if (bestLength >= 2)
		{
			return new ValueTuple<int, int>(bestOffset, bestLength);
		}
		return new ValueTuple<int, int>(-1, -1);
	}

	private static int GetMatchLength(byte[] data, int source, int target, int maxLength)
	{
		int length = 0;
		// Source may run past the start of target, so a match can overlap the bytes it repeats.
		while (source < data.Length && target < data.Length && data[source] == data[target] && length < maxLength)
		{
			length++;
			source++;
			target++;
		}
		return length;
	}

	private class BitWriter
	{
		public BitWriter(int bitCapacity)
		{
			// Rounds the bit capacity up to whole bytes for the initial list size.
			int capacity = (bitCapacity + 7) / 8;
			this.bytes = new List<byte>(capacity);
		}

		public void WriteBits(uint value, int count)
		{
			value <<= 32 - count;
			for (int i = 0; i < count; i++)
			{
				this.current <<= 1;
				if ((value & 2147483648u) != 0u)
				{
					this.current |= 1;
				}
				value <<= 1;
				this.bitCount++;
				if (this.bitCount == 8)
				{
					this.bytes.Add(this.current);
					this.bitCount = 0;
				}
			}
		}

		public byte[] ToBytes()
		{
			if (this.bitCount != 0)
			{
				// Moves the leftover bits to the top of the final byte, leaving its low bits zero.
				this.current <<= 8 - this.bitCount;
				this.bytes.Add(this.current);
				this.bitCount = 0;
			}
			return this.bytes.ToArray();
		}

		private List<byte> bytes;

		private int bitCount;

		private byte current;
	}
}

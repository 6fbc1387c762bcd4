/*
 * Keeps byte arrays that each start at their own address, and reads or writes values at absolute
 * addresses across them. Every access goes through GetSpanAt. It finds the segment that contains
 * the address and returns a span over that segment's own array, so writes change the stored data.
 * TakeBytes and TakeSpan require exactly one segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

class SegmentedBuffer
{
	public IReadOnlyList<AddressRange>              Segments             { get { return chunks; } }
	public int                                      Length               { get; private set; }

	/// <summary>
	/// binaries and chunks are parallel lists: index i of each describes the same segment.
	/// </summary>
	readonly List<byte[]>                           binaries             = new List<byte[]>();
	readonly List<AddressRange>                     chunks               = new List<AddressRange>();

	public SegmentedBuffer()
	{
	}

	public SegmentedBuffer(byte[] Data, uint Offset)
	{
		AppendChunk(Data, Offset);
	}

	/// <summary>
	/// GetBytes copies through ToArray, so the new buffer does not share arrays with Other.
	/// </summary>
	public SegmentedBuffer(SegmentedBuffer Other)
	{
		foreach (var chunk in Other.Segments)
			AppendChunk(Other.GetBytes(chunk), chunk.Start);
	}

	public SegmentedBuffer(SegmentedBuffer _Other, AddressRange _Chunk)
	{
		AppendChunk(_Other.GetBytes(_Chunk), _Chunk.Start);
	}

	public void AppendChunk(byte[] Data, uint Offset)
	{
		if (Data == null)
			throw new ArgumentNullException("Cannot add a null array");

		// Stores the caller's array itself, so later changes the caller makes to it show up here.
		// Length sums segment sizes and does not measure the address span.
		binaries.Add(Data);
		chunks.Add(new AddressRange(Offset, Data.Length));
		Length += Data.Length;
	}

	public AddressRange                     GetSingleSegment()
	{
		if (chunks.Count == 0)
			throw new Exception("No Data packed yet");

		// More than one segment cannot be returned as a single range, so this throws.
		if (chunks.Count != 1)
			throw new Exception(StringTable.GetString(12356));

		return chunks[0];
	}

	public Span<byte>                       GetSpan(AddressRange Chunk) => GetSpanAt(Chunk.Start, Chunk.Length);

	public Span<byte>                       GetSpanAt(uint Offset, int Size)
	{
		if (Size < 0)
			throw new ArgumentOutOfRangeException(nameof(Size));

		// Segments are tried in append order, and the first one containing Offset wins. An access
		// cannot cross into a following segment, even an adjacent one.
		for (int i = 0; i < chunks.Count; i++)
		{
			var contains = Segments[i];
			var chunk = binaries[i];

			if (!contains.Contains(Offset))
				continue;

			var endOffset = (uint)(Offset + Size);

			if (endOffset > contains.End)
				throw new ArgumentOutOfRangeException(nameof(Size), StringTable.GetString(14087));

			// For a segment starting at 0x1000, GetSpanAt(0x1010, 4) covers array indexes 0x10 to
			// 0x13.
			return new Span<byte>(chunk, (int)(Offset - contains.Start), Size);
		}

		throw new ArgumentOutOfRangeException(nameof(Offset), StringTable.GetString(14203));
	}

	public byte[]               GetBytes(AddressRange Chunk) => GetBytesAt(Chunk.Start, Chunk.Length);

	public byte[]               GetBytesAt(uint Offset, int Size)
	{
		return GetSpanAt(Offset, Size).ToArray();
	}

	/// <summary>
	/// The out value is discarded, and only the bytes of the single segment are returned as a copy.
	/// </summary>
	public byte[]               TakeBytes() => TakeBytesAt(out var dummy);
	public byte[]               TakeBytesAt(out uint StartingOffset)
	{
		var chunk = GetSingleSegment();
		StartingOffset = chunk.Start;
		return GetBytes(chunk);
	}

	/// <summary>
	/// Unlike TakeBytes, the span refers to the stored array, so writing through it changes the
	/// buffer.
	/// </summary>
	public Span<byte>           TakeSpan() => TakeSpanAt(out var dummy);
	public Span<byte>           TakeSpanAt(out uint StartingOffset)
	{
		var chunk = GetSingleSegment();
		StartingOffset = chunk.Start;
		return GetSpan(chunk);
	}

	public byte                 ReadByte(uint Orifgset)
	{
		return GetSpanAt(Orifgset, 1)[0];
	}

	public UInt16               ReadUInt16(uint Offset, EvbeFen.Endian Endianness)
	{
		return EndianBitConverter.ToUInt16(GetSpanAt(Offset, 2), Endianness);
	}

	public UInt32               ReadUInt24(uint Offset, EvbeFen.Endian Endianness)
	{
		return EndianBitConverter.ToUInt24(GetSpanAt(Offset, 3), Endianness);
	}

	public UInt32               ReadUInt32(uint Offset, EvbeFen.Endian Endianness)
	{
		return EndianBitConverter.ToUInt32(GetSpanAt(Offset, 4), Endianness);
	}

	public Int16                ReadInt16(uint Offset, EvbeFen.Endian Endianness)
	{
		return EndianBitConverter.ToInt16(GetSpanAt(Offset, 2), Endianness);
	}

	public Int32                ReadInt32(uint Offset, EvbeFen.Endian Endianness)
	{
		return EndianBitConverter.ToInt32(GetSpanAt(Offset, 4), Endianness);
	}

	/// <summary>
	/// Writes through the span into the stored segment array, and throws if Offset is in no
	/// segment.
	/// </summary>
	public void                 WriteByte(byte Data, uint Offset)
	{
		GetSpanAt(Offset, 1)[0] = Data;
	}

	public void                 WriteUInt16(UInt16 Data, EvbeFen.Endian Endianness, uint Offset)
	{
		EndianBitConverter.WriteUInt16(Data, Endianness, GetSpanAt(Offset, 2));
	}

	public void                 WriteUInt24(UInt32 Data, EvbeFen.Endian Endianness, uint Offset)
	{
		EndianBitConverter.WriteUInt24(Data, Endianness, GetSpanAt(Offset, 3));
	}

	public void                 WriteUInt32(UInt32 Data, EvbeFen.Endian Endianness, uint Offset)
	{
		EndianBitConverter.WriteUInt32(Data, Endianness, GetSpanAt(Offset, 4));
	}

	public void                 WriteInt16(Int16 Data, EvbeFen.Endian Endianness, uint Offset)
	{
		EndianBitConverter.WriteInt16(Data, Endianness, GetSpanAt(Offset, 2));
	}

	public void                 WriteInt32(Int32 Data, EvbeFen.Endian Endianness, uint Offset)
	{
		EndianBitConverter.WriteInt32(Data, Endianness, GetSpanAt(Offset, 4));
	}

	public void                 WriteSpan(ReadOnlySpan<byte> Datasrc, uint Offset)
	{
		// The whole source must fit inside one segment starting at Offset, or GetSpanAt throws
		// before anything is copied.
		Datasrc.CopyTo(GetSpanAt(Offset, Datasrc.Length));
	}
}

/*
 * Holds memory as separate byte blocks, each placed at a start address, and reads or writes values
 * at absolute addresses. SegmentedMemory keeps each block beside its AddressRange in two parallel
 * lists. Every address lookup goes through SpanAt, which finds the first range containing the
 * address and returns a Span over that block's own array, so writes change the stored data in
 * place. The GetOnly methods are for callers that expect exactly one block. LogEntry and
 * NamedValue are immutable value holders, and Forget has an empty body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using EvbeFen;

#region ECUFF

internal class LogEntry
{
    public ushort SequenceNumber { get; }

    public DateTime Timestamp { get; }

    public uint Checksum { get; }

    public string Label { get; }

    public LogEntry(ushort sequenceNumber, DateTime timestamp, uint checksum, string label)
    {
        SequenceNumber = sequenceNumber;
        Timestamp = timestamp;
        Checksum = checksum;
        Label = label;
    }
}

/// <summary>
/// Forget does nothing with the task; it only lets a call site discard a Task without awaiting it.
/// </summary>
internal static class TaskExtensions
{
    public static void Forget(this Task task)
    {
    }
}

internal struct NamedValue
{
    public string Name { get; }

    public int Value { get; }

    public NamedValue(string name, int value)
    {
        Name = name;
        Value = value;
    }
}

internal class SegmentedMemory
{
    public IReadOnlyList<AddressRange> Ranges => mRanges;

    /// <summary>
    /// Length is the sum of all appended block lengths. It is not the size of the address space
    /// covered, because ranges may be far apart or overlap.
    /// </summary>
    public int Length { get; private set; }

    /// <summary>
    /// mDatas[i] and mRanges[i] describe the same block. Append is the only place that adds to
    /// them, and it always adds to both together.
    /// </summary>
    private readonly List<byte[]> mDatas = [];
    private readonly List<AddressRange> mRanges = [];

    public SegmentedMemory()
    { }

    public SegmentedMemory(byte[] newData, uint start)
    {
        Append(newData, start);
    }

    /// <summary>
    /// GetBytes returns a fresh array from ToArray, so the new object does not share block storage
    /// with the source.
    /// </summary>
    public SegmentedMemory(SegmentedMemory copy)
    {
        foreach (var range in copy.Ranges)
            Append(copy.GetBytes(range), range.Start);
    }

    public SegmentedMemory(SegmentedMemory copy, AddressRange range)
    {
        Append(copy.GetBytes(range), range.Start);
    }

    /// <summary>
    /// The array is stored as given, not copied, so later changes through a returned Span are
    /// visible in the caller's array too.
    /// </summary>
    public void Append(byte[] newData, uint start)
    {
        if (newData == null)
            throw new ArgumentNullException(nameof(newData));
        mDatas.Add(newData);
        mRanges.Add(new AddressRange(start, newData.Length));
        Length += newData.Length;
    }

    /// <summary>
    /// Throws a localized exception for zero ranges and for two or more ranges.
    /// </summary>
    public AddressRange GetOnlyRange()
    {
        switch (Ranges.Count)
        {
            case 0:
                throw new Exception(Localization.Localized.Constants["RangeBlobWasEmpty"]);
            case 1:
                return Ranges[0];
            default:
                throw new Exception(Localization.Localized.Constants["RangeBlobWasFragmented"]);
        }
    }

    public Span<byte> SpanOfRange(AddressRange range)
    {
        return SpanAt(range.Start, range.Length);
    }

    /// <summary>
    /// Ranges are searched in the order they were appended, so if they overlap, the earliest
    /// matching block wins.
    /// </summary>
    public Span<byte> SpanAt(uint start, int size)
    {
        if (size < 0)
            throw new ArgumentOutOfRangeException(nameof(size));
        for (int i = 0; i < mRanges.Count; i++)
        {
            var range = mRanges[i];
            if (range.Contains(start))
            {
                // The offset into the block is relative to its start. For example, a block at
                // 0x1000 read at 0x1010 gives index 0x10.
                int index = (int)(start - range.Start);
                var data = mDatas[i];
                // A request that starts inside a range but runs past its End is rejected; it is
                // never continued into a following block.
                if ((uint)(start + size) > range.End)
                {
                    throw new ArgumentOutOfRangeException(nameof(size), Localization.Localized.Constants["RequestedDataSizeMustBeInSingleRange"]);
                }
                return new Span<byte>(data, index, size);
            }
        }
        // Reached when no range contains the start address, including when the object is empty.
        throw new ArgumentOutOfRangeException(nameof(start), Localization.Localized.Constants["RequestedDataNotInRanges"]);
    }

    public byte[] GetBytes(AddressRange range)
    {
        return GetBytesAt(range.Start, range.Length);
    }

    public byte[] GetBytesAt(uint start, int size)
    {
        return SpanAt(start, size).ToArray();
    }

    public byte[] GetOnlyBytes()
    {
        return GetOnlyBytesWithStart(out _);
    }

    public byte[] GetOnlyBytesWithStart(out uint start)
    {
        var range = GetOnlyRange();
        start = range.Start;
        return GetBytes(range);
    }

    public Span<byte> GetOnlySpan()
    {
        return GetOnlySpanWithStart(out _);
    }

    public Span<byte> GetOnlySpanWithStart(out uint start)
    {
        var range = GetOnlyRange();
        start = range.Start;
        return SpanOfRange(range);
    }

    public byte ReadByte(uint addr)
    {
        return SpanAt(addr, 1)[0];
    }

    public ushort ReadUInt16(uint addr, Endian endian)
    {
        return EndianConverter.ReadUInt16Span((ReadOnlySpan<byte>)SpanAt(addr, 2), endian);
    }

    /// <summary>
    /// Passes a 3-byte span to the 32-bit reader; the write side mirrors this with a 3-byte span.
    /// </summary>
    public uint ReadUInt24(uint addr, Endian endian)
    {
        return EndianConverter.ReadUInt32Span((ReadOnlySpan<byte>)SpanAt(addr, 3), endian);
    }

    public uint ReadUInt32(uint addr, Endian endian)
    {
        return EndianConverter.ReadUInt32SpanAlt((ReadOnlySpan<byte>)SpanAt(addr, 4), endian);
    }

    public short ReadInt16(uint addr, Endian endian)
    {
        return EndianConverter.ReadInt16Span((ReadOnlySpan<byte>)SpanAt(addr, 2), endian);
    }

    public int ReadInt32(uint addr, Endian endian)
    {
        return EndianConverter.ReadInt32Span((ReadOnlySpan<byte>)SpanAt(addr, 4), endian);
    }

    /// <summary>
    /// Writes go straight into the stored block through the Span returned by SpanAt.
    /// </summary>
    public void WriteByte(byte value, uint addr)
    {
        SpanAt(addr, 1)[0] = value;
    }

    public void WriteUInt16(ushort value, Endian endian, uint addr)
    {
        EndianConverter.WriteUInt16Span(value, endian, SpanAt(addr, 2));
    }

    public void WriteUInt24(uint value, Endian endian, uint addr)
    {
        EndianConverter.WriteUInt32Span(value, endian, SpanAt(addr, 3));
    }

    public void WriteUInt32(uint value, Endian endian, uint addr)
    {
        EndianConverter.WriteUInt32SpanAlt(value, endian, SpanAt(addr, 4));
    }

    public void WriteInt16(short value, Endian endian, uint addr)
    {
        EndianConverter.WriteInt16Span(value, endian, SpanAt(addr, 2));
    }

    public void WriteInt32(int value, Endian endian, uint addr)
    {
        EndianConverter.WriteInt32SpanAlt(value, endian, SpanAt(addr, 4));
    }
}
#endregion

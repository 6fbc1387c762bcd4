using System;

using System.Buffers.Binary;

namespace EvbeFen;

/// <summary>
/// Base for blocks whose checksums are computed over fixed sections.
/// </summary>
internal abstract class DataBlockBase : BufferProcessor {
    /// <summary/>
    public struct TableOffsets {
        public uint Offset;
        public uint Size;
        public uint Address;
        public uint Limit;
    }

    private readonly TableOffsets firstSection, secondSection, thirdSection, fourthSection;
    private readonly uint sectionSize;

    /// <summary>
    /// Checksum area 1.
    /// </summary>
    protected TableOffsets FirstSection => firstSection;

    /// <summary>
    /// Checksum area 2.
    /// </summary>
    protected TableOffsets SecondSection => secondSection;

    /// <summary>
    /// Checksum area 3.
    /// </summary>
    protected TableOffsets ThirdSection => thirdSection;

    /// <summary>
    /// Checksum area 4.
    /// </summary>
    protected TableOffsets FourthSection => fourthSection;

    /// <summary>
    /// Base address used by <see cref="PatchChecksums"/> to locate the adjusted checksum.
    /// </summary>
    protected uint SectionSize => sectionSize;

    /// <summary>
    /// constructor
    /// </summary>
    protected DataBlockBase(TableOffsets first, TableOffsets second, TableOffsets third, TableOffsets fourth, uint sectionSize) {
        firstSection = first;
        secondSection = second;
        thirdSection = third;
        fourthSection = fourth;
        this.sectionSize = sectionSize;
    }

    /// <summary>
    /// 16-bit checksum over the bytes from <paramref name="start"/> to <paramref name="end"/> inclusive.
    /// </summary>
    protected static ushort ReadUShortRange(SegmentedMemory memory, uint start, uint end) {
        int length = (int)(end - start + 1);
        System.ReadOnlySpan<byte> data = memory.SpanAt(start, length);
        return Checksum16Calculator.ComputeChecksum16Span(data, 0);
    }

    /// <summary>
    /// Big-endian 16-bit checksum over the words from <paramref name="start"/> to <paramref name="end"/> inclusive.
    /// </summary>
    protected static ushort ReadBigEndianUShort(SegmentedMemory memory, uint start, uint end) {
        // Here end is the address of the last 16-bit word, so 2 is added instead of 1. For
        // example, 0x100 to 0x10E covers 16 bytes.
        int length = (int)(end - start + 2);
        System.ReadOnlySpan<byte> data = memory.SpanAt(start, length);
        return Checksum16.ComputeChecksum16Span(data, Endian.Big, 0);
    }

    /// <summary>
    /// Computes the sum and XOR of the words in a range and stores them, or adjusts the stored checksum when the marker is present.
    /// </summary>
    protected void PatchChecksums(SegmentedMemory memory, uint sumAddress, uint xorAddress, uint firstAddress, uint lastAddress, uint skipAddress) {
        AddressRange range = memory.GetOnlyRange();
        System.ReadOnlySpan<byte> data = memory.SpanOfRange(range);
        uint rangeStart = range.Start;
        uint sum = 0;
        uint xor = 0;
        for (uint address = firstAddress; address <= lastAddress; address += 4)
        {
            // The sum slot, the XOR slot and the skip address are left out, so the stored values
            // never feed into their own checksums.
            if (address != sumAddress && address != xorAddress && address != skipAddress)
            {
                // Offsets are taken from the start of the single range, so every address summed
                // must lie inside that range.
                int offset = (int)(address - rangeStart);
                uint word = EndianConverter.ReadUInt32SpanAlt(data.Slice(offset, 4), Endian.Big);
                sum += word;
                xor ^= word;
            }
        }
        uint storedSum = memory.ReadUInt32(sumAddress, Endian.Big);
        // When the XOR slot holds the marker, neither slot is rewritten. Instead, the stored sum
        // minus the computed sum is added to the word at SectionSize + 36, wrapping modulo 2^32.
        // For example, a stored sum of 0x10 and a computed sum of 0x0C add 4 to that word.
        if (memory.ReadUInt32(xorAddress, Endian.Big) == 0x4554454B)
        {
            // Marker found, adjust the checksum kept behind the section
            uint adjustAddress = SectionSize + 32 + 4;
            uint adjusted = memory.ReadUInt32(adjustAddress, Endian.Big) + (storedSum - sum);
            memory.WriteUInt32(adjusted, Endian.Big, adjustAddress);
        }
        else
        {
            memory.WriteUInt32(sum, Endian.Big, sumAddress);
            memory.WriteUInt32(xor, Endian.Big, xorAddress);
        }
    }
}

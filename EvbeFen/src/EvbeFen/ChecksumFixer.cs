/*
 * Repairs 32-bit checksums held in a big-endian table of 12-byte entries (block start, inclusive
 * block end, checksum) inside a single-range memory image. ApplyPatch runs FixEntries repeatedly
 * until a pass rewrites nothing, because writing a checksum can change bytes that another entry's
 * block covers; if entries still change after five passes, it throws.
 */
using System;

using System.Buffers.Binary;

namespace EvbeFen;

/// <summary>
/// Corrects the block checksums listed in a table of block entries.
/// </summary>
internal class ChecksumFixer : BufferProcessor {
    private readonly uint tableAddress;

    // Maximum number of table entries
    private readonly int maxEntries;

    /// <summary>
    /// constructor
    /// </summary>
    public ChecksumFixer(uint tableAddress, int maxEntries = Int32.MaxValue) {
        this.tableAddress = tableAddress;
        this.maxEntries = maxEntries;
    }

    /// <summary/>
    public override void ApplyPatch(SegmentedMemory memory) {
        if (memory == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(5364));
        }

        for (var pass = 0; pass < 5; pass++)
        {
            if (FixEntries(memory) == 0)
            {
                return;
            }
        }

        throw new System.Exception(ResourceText.GetString(5356));
    }

    private int FixEntries(SegmentedMemory memory) {
        AddressRange range = memory.GetOnlyRange();
        uint end = range.End;
        int fixedCount = 0;
        uint blockStart, blockEnd, storedChecksum, checksum;
        for (int index = 0; index < maxEntries; index++)
        {
            // Entry addresses step by 12 bytes, so index 2 reads start, end and checksum at
            // tableAddress + 24, + 28 and + 32.
            uint entry = (uint)(tableAddress + 12 * index);
            blockStart = memory.ReadUInt32(entry, Endian.Big);
            blockEnd = memory.ReadUInt32(entry + 4, Endian.Big);
            storedChecksum = memory.ReadUInt32(entry + 8, Endian.Big);
            // A start past the range end ends the scan, while unused (0xffffffff) or empty entries
            // are skipped and scanning continues.
            if (blockStart > end)
            {
                break;
            }
            if (blockStart == 0xffffffff || blockEnd <= blockStart)
            {
                continue;
            }
            checksum = ComputeBlockChecksum(memory, blockStart, blockEnd);
            if (checksum == storedChecksum)
            {
                continue;
            }
            memory.WriteUInt32(checksum, Endian.Big, entry + 8);
            fixedCount++;
        }
        return fixedCount;
    }

    private static uint ComputeBlockChecksum(SegmentedMemory memory, uint blockStart, uint blockEnd) {
        // The end is inclusive, so a block from 0x100 to 0x1FF gives a length of 256.
        int length = (int)(blockEnd - blockStart + 1);
        Span<byte> block = memory.SpanAt(blockStart, length);
        // The subtraction wraps in uint arithmetic.
        return 1520805210 - Checksum32.ComputeChecksum32Span(block, Endian.Big, 0);
    }
}
